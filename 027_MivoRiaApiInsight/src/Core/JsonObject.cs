/*
 * Holds one JSON value as a type tag plus a boxed payload (string, long, double, bool, a list of
 * JsonObject or a string-keyed dictionary of JsonObject), and converts between that tree, JSON
 * text and application objects. Parse resets the instance and scans the text using UpdateIndexes
 * to find the next token, FindDoubleQuoteEnd to close strings and FindItemEnd to step over
 * separators, recursing into a fresh JsonObject for each array element or dictionary value.
 * ParseOld follows the same flow using UpdateIndexesOld and FindItemEndOld. ToString writes the
 * tree back out, escaping strings through ConvertStringToJson, while ConvertStringFromJson
 * reverses those escapes during parsing. The static ConvertObjectToJson family serialises
 * arbitrary objects through reflection with a shared depth counter, the generic Convert helpers
 * map IJsonWriter and IJsonReader types to and from trees, and the Validate methods throw
 * JsonObjectException when a node's type or size is outside the given bounds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Common.Interfaces.Core;
namespace MivoRia.Api.Insight.Core {
    /// <summary>
    /// The instance's own _objectType doubles as parser state: Null or Unknown means no value has
    /// been read yet, and Array or Dictionary means later tokens are members. Scalar payloads are
    /// boxed values or strings, while containers hold the list or dictionary object itself, so
    /// callers that take ArrayObject or DictionaryObject and change it change this node.
    /// </summary>
    public class JsonObject {
        /// <summary>
        /// Written bare, without quotes, in place of any value that exceeds the depth limit, and in
        /// place of streams and loggers, in the reflection-based serialiser.
        /// </summary>
        public const string NotAvailableString = "NA";
        public const string NullString = "null";
        public const string TrueString = "true";
        public const string FalseString = "false";
        /// <summary>
        /// Turns a dictionary key of any type into the string key used in the JSON object;
        /// ConvertDictionaryToJsonObject falls back to the key's ToString when none is supplied.
        /// </summary>
        public delegate string ConvertObjectToStringDelegate(object key);
        /// <summary>
        /// Turns a JSON object key back into a dictionary key; the result is cast to TKey, so it
        /// must return that exact type.
        /// </summary>
        public delegate object ConvertStringToObjectDelegate(string key);
        /// <summary>
        /// Depth limit for the overloads that take no level. The first value counts as level 1, so
        /// with this limit a value reached at level 11 is replaced by "NA" and the values above it
        /// still appear.
        /// </summary>
        private const int MaxLevelDefault = 10;
        /// <summary>
        /// Every parse error uses this message with the character index where scanning stood, so
        /// the index is only a hint and not always the position of the bad character.
        /// </summary>
        private const string InvalidFormat = "Invalid format, found at character position {0}.";
        /// <summary>
        /// Shared instance built by the default constructor, so it starts as ObjectType.Null.
        /// </summary>
        public static readonly JsonObject Null = new JsonObject();
        /// <summary>
        /// Characters that can begin a number. The minus sign is included so that negative numbers
        /// are found at their sign, and the numeric regex then decides whether a real number
        /// follows.
        /// </summary>
        private static readonly char[] IntegerChars = new char[] { '-', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
        /// <summary>
        /// FindItemEnd looks for the first of these three characters after a value to decide
        /// whether another member follows or the container closes.
        /// </summary>
        private static readonly char[] ItemEndChars = new char[] { ',', ']', '}' };
        /// <summary>
        /// The five structural characters that UpdateIndexes finds with a single IndexOfAny; the
        /// character at the match position is then inspected to tell them apart.
        /// </summary>
        private static readonly char[] DoubleQuoteOrBracketChars = new char[] { '"', '{', '}', '[', ']' };
        /// <summary>
        /// The lazy group 1 captures the text before the first keyword, so its length added to the
        /// search start gives the keyword's position, and group 2 says which keyword it was.
        /// Singleline lets the prefix span line breaks.
        /// </summary>
        private static readonly Regex RegexTrueFalseOrNull = new Regex("^(.*?)(true|false|null)", RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Group 1 is the text before the first recognised escape, group 2 is the escape letter or
        /// "u" with four hex digits, and group 3 is the rest, which ConvertStringFromJson feeds
        /// back into the loop.
        /// </summary>
        private static readonly Regex RegexCheckFromJson = new Regex("^(.*?)\\\\([\"\\\\\\/nrtbf]|u[0-9A-Fa-f]{4})(.*)$", RegexOptions.Compiled);
        /// <summary>
        /// Matches the first character that needs escaping: quote, backslash, slash, CR, tab,
        /// backspace, form feed or any char from U+0100 up. Line feed is absent because
        /// ConvertStringToJson splits on it first; chars below U+0100 that are not listed are
        /// copied unchanged.
        /// </summary>
        private static readonly Regex RegexCheckToJson = new Regex("^(.*?)([\"\\\\\\/\\r\\t\\u0008\\u000C\\u0100-\\uFFFF])(.*)$", RegexOptions.Compiled);
        /// <summary>
        /// Reads a number at the start of the text: optional minus, digits, optional fraction and
        /// optional exponent. For "-12.5e3," it captures "-12.5e3" and leaves the comma for
        /// FindItemEnd.
        /// </summary>
        private static readonly Regex RegexIntegerFloatItem = new Regex("^(-?\\d+(?:\\.\\d+)?(?:[eE][+-]?\\d+)?)", RegexOptions.Compiled);
        /// <summary>
        /// Applied to the captured number to pick the payload type: "42" becomes a long Integer,
        /// while "4.0" or "1e3" becomes a double Float.
        /// </summary>
        private static readonly Regex RegexIntegerItem = new Regex("^(-?\\d+)$", RegexOptions.Compiled);
        /// <summary>
        /// Static, so one format applies to ToString of every Float node in the process; null means
        /// the plain invariant-culture ToString of the double.
        /// </summary>
        private static string _floatFormat;
        /// <summary>
        /// New instances start as Null; the parser's placeholder instances are set to Unknown
        /// through the private constructor instead.
        /// </summary>
        private JsonObject.ObjectType _objectType = JsonObject.ObjectType.Null;
        private object _object;
        public static string FloatFormat { get { return _floatFormat; } set { _floatFormat = value; } }
        /// <summary>
        /// Returns the stored list itself, not a copy, or null when this node is not an array.
        /// </summary>
        public IList<JsonObject> ArrayObject { get { return IsArray ? (IList<JsonObject>)_object : null; } }
        /// <summary>
        /// An Integer node counts as true only when it holds exactly 1, so 2 or -1 read as false;
        /// every non-boolean, non-integer node reads as false.
        /// </summary>
        public bool BooleanObject { get { return IsBoolean ? (bool)_object : IsInteger ? 1L == IntegerObject : false; } }
        /// <summary>
        /// Scalars and null nodes report 0 instead of throwing.
        /// </summary>
        public int Count { get { return IsDictionary ? DictionaryObject.Count : IsArray ? ArrayObject.Count : 0; } }
        /// <summary>
        /// Reads the Integer payload as ticks. JsonObject(DateTime) stores only Ticks and not Kind,
        /// so the value always comes back marked Utc; a non-integer node gives tick 0.
        /// </summary>
        public DateTime DateTimeObject { get { return new DateTime(this.IntegerObject, DateTimeKind.Utc); } }
        public IDictionary<string, JsonObject> DictionaryObject { get { return IsDictionary ? (IDictionary<string, JsonObject>)_object : null; } }
        /// <summary>
        /// An Integer node is widened to double, e.g. 3 gives 3.0; any other node type goes through
        /// IntegerObject and gives 0.0.
        /// </summary>
        public double FloatObject { get { return IsFloat ? (double)_object : (double)IntegerObject; } }
        /// <summary>
        /// Returns 0 for every non-integer node, including Float, so 2.7 is not truncated to 2 but
        /// reads as 0.
        /// </summary>
        public long IntegerObject { get { return IsInteger ? (long)_object : 0L; } }
        public bool IsArray { get { return _objectType == ObjectType.Array; } }
        public bool IsBoolean { get { return _objectType == ObjectType.Boolean; } }
        public bool IsDictionary { get { return _objectType == ObjectType.Dictionary; } }
        public bool IsFloat { get { return _objectType == ObjectType.Float; } }
        public bool IsInteger { get { return _objectType == ObjectType.Integer; } }
        public bool IsNull { get { return _objectType == ObjectType.Null; } }
        /// <summary>
        /// The parser checks this to tell whether the node still has no value and the next token
        /// should decide its type.
        /// </summary>
        public bool IsNullOrUnknown { get { return IsNull || IsUnknown; } }
        public bool IsString { get { return _objectType == ObjectType.String; } }
        public bool IsUnknown { get { return _objectType == ObjectType.Unknown; } }
        public JsonObject.ObjectType JsonObjectType { get { return _objectType; } }
        public string StringObject { get { return IsString ? (string)_object : null; } }
        /// <summary>
        /// Reads the Integer payload as TimeSpan ticks, the counterpart of JsonObject(TimeSpan).
        /// </summary>
        public TimeSpan TimeSpanObject { get { return new TimeSpan(this.IntegerObject); } }
        /// <summary>
        /// The setter accepts only exact runtime types: a boxed int or float is rejected because it
        /// is not a long or double, and containers must be the concrete List&lt;JsonObject&gt; or
        /// Dictionary&lt;string, JsonObject&gt;, although the constructors also accept interfaces.
        /// Assigning null turns the node into Null.
        /// </summary>
        public object Value {
            get { return _object; }
            set {
                if(value != null) {
                    if(value is string) {
                        _object = value;
                        _objectType = ObjectType.String;
                    } else if(value is long) {
                        _object = value;
                        _objectType = ObjectType.Integer;
                    } else if(value is double) {
                        _object = value;
                        _objectType = ObjectType.Float;
                    } else if(value is List<JsonObject>) {
                        _object = value;
                        _objectType = ObjectType.Array;
                    } else if(value is Dictionary<string, JsonObject>) {
                        _object = value;
                        _objectType = ObjectType.Dictionary;
                    } else if(value is bool) {
                        _object = value;
                        _objectType = ObjectType.Boolean;
                    } else {
                        // Any other type throws, with the offending type's name in the message.
                        throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, "Invalid object assignment due to using type '{0}'.", value.GetType().Name));
                    }
                } else {
                    _object = null;
                    _objectType = ObjectType.Null;
                }
            }
        }
        /// <summary>
        /// Returns null for a non-array node; for an array, an out-of-range index throws from the
        /// list itself.
        /// </summary>
        public JsonObject this[int index] {
            get {
                JsonObject json = null;
                if(IsArray) {
                    json = ((IList<JsonObject>)_object)[index];
                }
                return json;
            }
        }
        /// <summary>
        /// Returns null both for a non-dictionary node and for a missing key. The cast needs the
        /// payload to be a concrete Dictionary&lt;string, JsonObject&gt;.
        /// </summary>
        public JsonObject this[string key] {
            get {
                JsonObject json = null;
                if(IsDictionary) {
                    ((Dictionary<string, JsonObject>)_object).TryGetValue(key, out json);
                }
                return json;
            }
        }
        public JsonObject() {
        }
        /// <summary>
        /// Deep copy: arrays and dictionaries are rebuilt with each child copied recursively, so
        /// changing the copy's containers leaves the source alone. Strings and boxed numbers or
        /// bools keep the same reference, which is harmless because those are immutable. A null
        /// copyFrom throws when its fields are read.
        /// </summary>
        public JsonObject(JsonObject copyFrom) {
            _objectType = copyFrom._objectType;
            // The default branch handles every scalar, Null and Unknown, copying the tag and
            // payload reference unchanged.
            switch(_objectType) {
                default: {
                        _object = copyFrom._object;
                        break;
                    }
                case ObjectType.Array: {
                        // A container tag with no payload is copied as a plain Null node.
                        if(copyFrom._object != null) {
                            IList<JsonObject> values = copyFrom.ArrayObject;
                            int count = values.Count;
                            // Math.Max keeps the initial capacity at one or more even for an empty
                            // source list.
                            List<JsonObject> list = new List<JsonObject>(Math.Max(1, count));
                            _object = list;
                            for(int i = 0; i < count; ++i) {
                                list.Add(new JsonObject(values[i]));
                            }
                        } else {
                            _object = null;
                            _objectType = ObjectType.Null;
                        }
                        break;
                    }
                case ObjectType.Dictionary: {
                        if(copyFrom._object != null) {
                            IDictionary<string, JsonObject> values = copyFrom.DictionaryObject;
                            int count = values.Count;
                            // Capacity is 1 + 2 * count, e.g. 7 slots for 3 entries, so the copy
                            // can grow without immediate rehashing.
                            Dictionary<string, JsonObject> dict = new Dictionary<string, JsonObject>(1 + (2 * count));
                            _object = dict;
                            foreach(KeyValuePair<string, JsonObject> pair in values) {
                                dict[pair.Key] = new JsonObject(pair.Value);
                            }
                        } else {
                            _object = null;
                            _objectType = ObjectType.Null;
                        }
                        break;
                    }
            }
        }
        public JsonObject(bool value) {
            _object = value;
            _objectType = ObjectType.Boolean;
        }
        /// <summary>
        /// With treatAsInteger the flag is stored as 1 or 0, which BooleanObject still reads back
        /// as true or false.
        /// </summary>
        public JsonObject(bool value, bool treatAsInteger) {
            if(treatAsInteger) {
                _object = value ? 1L : 0L;
                _objectType = ObjectType.Integer;
            } else {
                _object = value;
                _objectType = ObjectType.Boolean;
            }
        }
        /// <summary>
        /// Only the tick count is kept; the DateTimeKind is dropped, and DateTimeObject later
        /// reports Utc.
        /// </summary>
        public JsonObject(DateTime value) {
            _object = value.Ticks;
            _objectType = ObjectType.Integer;
        }
        public JsonObject(TimeSpan value) {
            _object = value.Ticks;
            _objectType = ObjectType.Integer;
        }
        /// <summary>
        /// A null string gives a Null node rather than a String with no payload.
        /// </summary>
        public JsonObject(string value) {
            _object = value;
            _objectType = (value == null) ? ObjectType.Null : ObjectType.String;
        }
        public JsonObject(long value) {
            _object = value;
            _objectType = ObjectType.Integer;
        }
        public JsonObject(double value) {
            _object = value;
            _objectType = ObjectType.Float;
        }
        /// <summary>
        /// A null list is stored with the Array tag and no payload, unlike the string and
        /// dictionary constructors, which turn null into Null.
        /// </summary>
        public JsonObject(IList<JsonObject> value) {
            _object = value;
            _objectType = ObjectType.Array;
        }
        /// <summary>
        /// The list is not copied, and ToString and the string indexer cast the payload to
        /// Dictionary&lt;string, JsonObject&gt;, so other IDictionary types are only usable through
        /// DictionaryObject.
        /// </summary>
        public JsonObject(IDictionary<string, JsonObject> value) {
            _object = value;
            _objectType = (value == null) ? ObjectType.Null : ObjectType.Dictionary;
        }
        /// <summary>
        /// Used by the parser as new JsonObject(ObjectType.Unknown, null), which SetValue accepts,
        /// to make a placeholder array element that has not been typed yet.
        /// </summary>
        private JsonObject(ObjectType objectType, object value) {
            this.SetValue(objectType, value);
        }
        /// <summary>
        /// Escapes text for use inside JSON quotes but does not add the quotes. Null stays null and
        /// empty stays empty. Example: a, quote, b, line feed, c splits into "a\"b" and "c"; the
        /// first line gives a, backslash, quote, b; then the literal two characters backslash n are
        /// appended, then c.
        /// </summary>
        public static string ConvertStringToJson(string input) {
            if(input == null) {
                return null;
            } else if(input.Length == 0) {
                return string.Empty;
            }
            StringBuilder output = new StringBuilder(input.Length);
            // Splitting on line feed turns every newline into an escaped \n at the joins, which is
            // why the escape regex leaves line feed out.
            string[] lines = input.Split(new char[] { '\n' });
            string s = null;
            Match m = null;
            char c;
            int c2 = lines.Length;
            for(int i = 0; i < c2; ++i) {
                if(0 < i) {
                    output.Append(@"\n");
                }
                s = lines[i];
                // Each pass copies the text before the next escapable character, writes its escape
                // and continues with the remainder; when no match remains, the rest is copied and
                // the line is done.
                for(; 0 < s.Length; ) {
                    m = RegexCheckToJson.Match(s);
                    if(m.Success) {
                        // The backslash is written here once, and each case below adds only the
                        // escape letter or the rest of the sequence.
                        output.AppendFormat(CultureInfo.InvariantCulture, @"{0}\", m.Groups[1].ToString());
                        c = m.Groups[2].ToString()[0];
                        s = m.Groups[3].ToString();
                        switch(c) {
                            case '"': {
                                    output.Append('"');
                                    break;
                                }
                            case '\r': {
                                    output.Append('r');
                                    break;
                                }
                            case '\t': {
                                    output.Append('t');
                                    break;
                                }
                            case '\\': {
                                    output.Append('\\');
                                    break;
                                }
                            case '/': {
                                    output.Append('/');
                                    break;
                                }
                            case '\b': {
                                    output.Append('b');
                                    break;
                                }
                            case '\f': {
                                    output.Append('f');
                                    break;
                                }
                            default: {
                                    output.AppendFormat(CultureInfo.InvariantCulture, @"u{0:X4}", (int)c);
                                    break;
                                }
                        }
                    } else {
                        output.Append(s);
                        break;
                    }
                }
            }
            return output.ToString();
        }
        /// <summary>
        /// Reverses JSON escapes; null gives null. The regex finds the leftmost recognised escape
        /// each time. Example: the input backslash, backslash, n matches the doubled backslash
        /// first and outputs one backslash, then the remaining "n" has no escape and is copied, so
        /// the result is backslash n as two plain characters. A backslash followed by any other
        /// letter is not matched and is copied unchanged.
        /// </summary>
        public static string ConvertStringFromJson(string input) {
            if(input == null) {
                return null;
            }
            StringBuilder output = new StringBuilder(input.Length);
            Match m = null;
            char c;
            string s;
            for(; ; ) {
                m = RegexCheckFromJson.Match(input);
                if(!m.Success) {
                    break;
                }
                // The text before the escape is appended unchanged.
                output.AppendFormat(CultureInfo.InvariantCulture, "{0}", m.Groups[1].ToString());
                s = m.Groups[2].ToString();
                c = s[0];
                // The rest after the escape becomes the new input, so each loop pass handles one
                // escape from left to right.
                input = m.Groups[3].ToString();
                switch(c) {
                    case '"': {
                            output.Append('"');
                            break;
                        }
                    case 'r': {
                            output.Append('\r');
                            break;
                        }
                    case 't': {
                            output.Append('\t');
                            break;
                        }
                    case '\\': {
                            output.Append('\\');
                            break;
                        }
                    case '/': {
                            output.Append('/');
                            break;
                        }
                    case 'b': {
                            output.Append('\b');
                            break;
                        }
                    case 'f': {
                            output.Append('\f');
                            break;
                        }
                    case 'n': {
                            output.Append('\n');
                            break;
                        }
                    default: {
                            // Substring(1) drops the 'u' and leaves four hex digits.
                            // Each escape gives one UTF-16 code unit, so an escaped surrogate
                            // half is appended as is and pairs with its neighbour.
                            c = (char)int.Parse(s.Substring(1), NumberStyles.HexNumber);
                            output.Append(c);
                            break;
                        }
                }
            }
            // Appends the text after the last escape, or the whole input when there were no
            // escapes.
            output.Append(input);
            return output.ToString();
        }
        /// <summary>
        /// Starts a fresh depth count at 0 with the default limit.
        /// </summary>
        public static string ConvertCollectionToJson(ICollection collection) {
            int level = 0;
            return ConvertCollectionToJson(collection, ref level, MaxLevelDefault);
        }
        /// <summary>
        /// level is shared by reference with ConvertObjectToJson, incremented on entry and
        /// decremented on every exit path, so the caller's count is back where it was afterwards. A
        /// dictionary is written as a JSON array of its values only, and a null collection gives
        /// "null". Example: a List&lt;int&gt; given to ConvertObjectToJson uses level 1, this call
        /// uses level 2, and each element uses level 3.
        /// </summary>
        public static string ConvertCollectionToJson(ICollection collection, ref int level, int maxLevel) {
            // Past the limit the whole collection becomes "NA"; the undo keeps the shared counter
            // balanced.
            if(++level > maxLevel) {
                --level;
                return NotAvailableString;
            }
            int index = 0;
            StringBuilder output = new StringBuilder();
            if(collection != null) {
                IDictionary iDictionary = collection as IDictionary;
                if(iDictionary != null) {
                    collection = iDictionary.Values;
                }
                output.Append("[");
                foreach(object entry in collection) {
                    if(0 < index++) {
                        output.Append(",");
                    }
                    output.Append(ConvertObjectToJson(entry, ref level, maxLevel));
                }
                output.Append("]");
            } else {
                output.Append(NullString);
            }
            --level;
            return output.ToString();
        }
        /// <summary>
        /// Writes a JSON object whose keys also go through ConvertObjectToJson, so string keys are
        /// quoted and escaped while numeric keys are written bare, e.g. {1:"a"}. Each key and value
        /// starts a fresh depth count through the one-argument overload, so nesting inside a value
        /// is not counted against an outer level.
        /// </summary>
        public static string ConvertDictionaryToJson(IDictionary dictionary) {
            int index = 0;
            StringBuilder output = new StringBuilder();
            if(dictionary != null) {
                output.Append("{");
                ICollection keys = dictionary.Keys;
                foreach(object key in keys) {
                    if(0 < index++) {
                        output.Append(",");
                    }
                    output.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1}", ConvertObjectToJson(key), ConvertObjectToJson(dictionary[key]));
                }
                output.Append("}");
            } else {
                output.Append(NullString);
            }
            return output.ToString();
        }
        /// <summary>
        /// Starts a fresh depth count at 0 with the default limit.
        /// </summary>
        public static string ConvertObjectToJson(object value) {
            int level = 0;
            return ConvertObjectToJson(value, ref level, MaxLevelDefault);
        }
        /// <summary>
        /// The branch order sets the output: primitives, strings, DateTime, byte arrays,
        /// collections, enums, then any other object by reflection over public instance properties;
        /// Stream and ILogger values become "NA". level rises on entry and falls on exit, and
        /// nested properties and collections share it, so deep object graphs and self-references
        /// end in "NA" once maxLevel is passed.
        /// </summary>
        public static string ConvertObjectToJson(object value, ref int level, int maxLevel) {
            if(++level > maxLevel) {
                --level;
                return NotAvailableString;
            }
            StringBuilder output = new StringBuilder();
            Type type = null;
            if(value != null) {
                type = value.GetType();
                if(type.IsPrimitive) {
                    if(value is bool) {
                        // bool.ToString gives "True" or "False", so lowercasing produces the JSON
                        // literals.
                        output.Append(value.ToString().ToLowerInvariant());
                    } else if((value is float) || (value is double)) {
                        // Floats and doubles always get three decimals in invariant culture, e.g.
                        // 1.23456 becomes 1.235 and 2.5 becomes 2.500.
                        output.AppendFormat(CultureInfo.InvariantCulture, "{0:f3}", value);
                    } else {
                        output.Append(value.ToString());
                    }
                } else if(value is string) {
                    output.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\"", ConvertStringToJson(value.ToString()));
                } else if(value is DateTime) {
                    output.Append(DateTimeUtility.GetString((DateTime)value, DateTimeUtility.Format.YYYYMMDDHHMISSMSC));
                } else if(value is byte[]) {
                    output.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\"", StringUtility.ConvertByteArrayToHexString((byte[])value));
                } else if(value is ICollection) {
                    output.Append(ConvertCollectionToJson((ICollection)value, ref level, maxLevel));
                } else if(type.IsEnum) {
                    // Appending the boxed enum writes its name through ToString, unquoted.
                    output.Append(value);
                } else if(!(value is Stream) && !(value is MivoRia.Common.Interfaces.Core.ILogger)) {
                    BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty;
                    // For Job only the properties declared on its own type are written; inherited
                    // public properties are left out.
                    if(value is Job) {
                        flags = flags | BindingFlags.DeclaredOnly;
                    }
                    PropertyInfo[] pi = type.GetProperties(flags);
                    PropertyInfo p = null;
                    string pName;
                    int c = pi.Length;
                    int pI = 0, index = 0;
                    output.Append("{");
                    for(; pI < c; ++pI) {
                        p = pi[pI];
                        // PropertyInfo.ToString gives the property's signature text; the character
                        // checked below is the one that closes an indexer's parameter list.
                        pName = p.ToString();
                        // Ignore extra body information of the indexers (properties with arguments)
                        if(!pName[pName.Length-1].Equals((char)0x5D)) {
                            if(0 < index++) {
                                output.Append(",");
                            }
                            // Property names are written inside quotes as they are, without
                            // escaping, and each value recurses with the shared level.
                            output.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\":{1}", p.Name, ConvertObjectToJson(p.GetValue(value, null), ref level, maxLevel));
                        }
                    }
                    output.Append("}");
                } else {
                    output.Append(JsonObject.NotAvailableString);
                }
            } else {
                output.Append(NullString);
            }
            --level;
            return output.ToString();
        }
        /// <summary>
        /// Each element's Write supplies its node through the out parameter, in list order. A null
        /// or empty list gives a Null node, not an empty array.
        /// </summary>
        public static JsonObject ConvertListToJsonObject<T>(IList<T> list) where T : IJsonWriter {
            JsonObject json = null;
            int c = (list == null) ? 0 : list.Count;
            if(0 < c) {
                List<JsonObject> jsons = new List<JsonObject>(c);
                JsonObject json2 = null;
                for(int i = 0; i < c; ++i) {
                    list[i].Write(out json2);
                    jsons.Add(json2);
                }
                json = new JsonObject(jsons);
            } else {
                json = new JsonObject();
            }
            return json;
        }
        /// <summary>
        /// Same as ConvertListToJsonObject but for arrays; a null or empty array gives a Null node.
        /// </summary>
        public static JsonObject ConvertArrayToJsonObject<T>(T[] array) where T : IJsonWriter {
            JsonObject json = null;
            int c = (array == null) ? 0 : array.Length;
            if(0 < c) {
                List<JsonObject> jsons = new List<JsonObject>(c);
                JsonObject json2 = null;
                for(int i = 0; i < c; ++i) {
                    array[i].Write(out json2);
                    jsons.Add(json2);
                }
                json = new JsonObject(jsons);
            } else {
                json = new JsonObject();
            }
            return json;
        }
        /// <summary>
        /// An existing list is always cleared first. Elements are added only when json is a
        /// non-empty array, so any other node leaves the list empty, or null if it was null, and
        /// the list is created only when there is at least one element. Each element is a new T
        /// filled by its own Read. A null json throws on the first property access.
        /// </summary>
        public static void ConvertJsonObjectToList<T>(JsonObject json, ref List<T> list) where T : class, IJsonReader, new() {
            IList<JsonObject> jsons = json.ArrayObject;
            int c = (jsons == null) ? 0 : jsons.Count;
            T value = default(T);
            if(list != null) {
                list.Clear();
            }
            if(0 < c) {
                if(list == null) {
                    list = new List<T>(c);
                }
                foreach(JsonObject json2 in jsons) {
                    value = new T();
                    value.Read(json2);
                    list.Add(value);
                }
            }
        }
        /// <summary>
        /// Keys are copied as they are; each value's Write gives the node. A null or empty
        /// dictionary gives a Null node, not an empty object.
        /// </summary>
        public static JsonObject ConvertDictionaryToJsonObject<T>(IDictionary<string, T> dictionary) where T : IJsonWriter {
            JsonObject json = null;
            int c = (dictionary == null) ? 0 : dictionary.Count;
            if(0 < c) {
                Dictionary<string, JsonObject> jsons = new Dictionary<string, JsonObject>(1 + c);
                JsonObject json2 = null;
                foreach(KeyValuePair<string, T> pair in dictionary) {
                    pair.Value.Write(out json2);
                    jsons[pair.Key] = json2;
                }
                json = new JsonObject(jsons);
            } else {
                json = new JsonObject();
            }
            return json;
        }
        public static JsonObject ConvertDictionaryToJsonObject<TKey, TValue>(IDictionary<TKey, TValue> dictionary) where TValue : IJsonWriter, IKey {
            return ConvertDictionaryToJsonObject<TKey, TValue>(dictionary, null);
        }
        /// <summary>
        /// The JSON key comes from delKeyToString, or from the key's ToString when it is null. Keys
        /// are stored through the indexer, so two keys with the same string form leave only the
        /// later entry.
        /// </summary>
        public static JsonObject ConvertDictionaryToJsonObject<TKey, TValue>(IDictionary<TKey, TValue> dictionary, ConvertObjectToStringDelegate delKeyToString) where TValue : IJsonWriter, IKey {
            JsonObject json = null;
            int c = (dictionary == null) ? 0 : dictionary.Count;
            string key = null;
            if(0 < c) {
                Dictionary<string, JsonObject> jsons = new Dictionary<string, JsonObject>(1 + c);
                JsonObject json2 = null;
                foreach(KeyValuePair<TKey, TValue> pair in dictionary) {
                    pair.Value.Write(out json2);
                    key = (delKeyToString == null) ? pair.Key.ToString() : delKeyToString(pair.Key);
                    jsons[key] = json2;
                }
                json = new JsonObject(jsons);
            } else {
                json = new JsonObject();
            }
            return json;
        }
        /// <summary>
        /// Same rules as ConvertJsonObjectToList: the target is cleared, created only when there
        /// are entries, and each value is a new T filled by Read. A non-dictionary or empty node
        /// leaves it empty or null.
        /// </summary>
        public static void ConvertJsonObjectToDictionary<T>(JsonObject json, ref Dictionary<string, T> dictionary) where T : class, IJsonReader, new() {
            IDictionary<string, JsonObject> jsons = json.DictionaryObject;
            int c = (jsons == null) ? 0 : jsons.Count;
            T value = default(T);
            if(dictionary != null) {
                dictionary.Clear();
            }
            if(0 < c) {
                if(dictionary == null) {
                    dictionary = new Dictionary<string, T>(1 + c);
                }
                foreach(KeyValuePair<string, JsonObject> pair in jsons) {
                    value = new T();
                    value.Read(pair.Value);
                    dictionary[pair.Key] = value;
                }
            }
        }
        public static void ConvertJsonObjectToDictionary<TKey, TValue>(JsonObject json, ref Dictionary<TKey, TValue> dictionary) where TValue : class, IJsonReader, IKey, new() {
            ConvertJsonObjectToDictionary<TKey, TValue>(json, ref dictionary, null);
        }
        /// <summary>
        /// Without delStringToKey the dictionary key is the value's own Key after Read, not the
        /// JSON key; with it, the JSON key is converted. Either result is cast to TKey and throws
        /// InvalidCastException on a type mismatch. Entries with equal keys overwrite each other.
        /// </summary>
        public static void ConvertJsonObjectToDictionary<TKey, TValue>(JsonObject json, ref Dictionary<TKey, TValue> dictionary, ConvertStringToObjectDelegate delStringToKey) where TValue : class, IJsonReader, IKey, new() {
            IDictionary<string, JsonObject> jsons = json.DictionaryObject;
            int c = (jsons == null) ? 0 : jsons.Count;
            TValue value = default(TValue);
            TKey key = default(TKey);
            if(dictionary != null) {
                dictionary.Clear();
            }
            if(0 < c) {
                if(dictionary == null) {
                    dictionary = new Dictionary<TKey, TValue>(1 + c);
                }
                foreach(KeyValuePair<string, JsonObject> pair in jsons) {
                    value = new TValue();
                    value.Read(pair.Value);
                    key = (TKey)((delStringToKey == null) ? value.Key : delStringToKey(pair.Key));
                    dictionary[key] = value;
                }
            }
        }
        /// <summary>
        /// A null object gives a Null node; otherwise the object's Write supplies the node.
        /// </summary>
        public static JsonObject ConvertObjectToJsonObject<T>(T obj) where T : IJsonWriter {
            JsonObject json = null;
            if(obj != null) {
                obj.Write(out json);
            } else {
                json = new JsonObject();
            }
            return json;
        }
        public static void ConvertJsonObjectToObject<T>(JsonObject json, ref T obj) where T : class, IJsonReader, new() {
            JsonObject.ConvertJsonObjectToObject<T>(json, ref obj, false);
        }
        /// <summary>
        /// When the flag is false the object is always read, and created first if it is null. When
        /// the flag is true and the node is Null or Unknown, obj is set to null instead of being
        /// read.
        /// </summary>
        public static void ConvertJsonObjectToObject<T>(JsonObject json, ref T obj, bool setObjectToNullIfJsonObjectIsNull) where T : class, IJsonReader, new() {
            if((setObjectToNullIfJsonObjectIsNull == false) || (false == json.IsNullOrUnknown)) {
                if(obj == null) {
                    obj = new T();
                }
                obj.Read(json);
            } else {
                obj = null;
            }
        }
        /// <summary>
        /// The end index returned by Parse is ignored, so text after the first value is not
        /// checked; a null string leaves the node Null before Read runs.
        /// </summary>
        public static T ParseJsonObjectToObject<T>(string jsonData) where T : IJsonReader, new() {
            T obj = new T();
            JsonObject json = new JsonObject();
            json.Parse(jsonData);
            obj.Read(json);
            return obj;
        }
        /// <summary>
        /// Both bounds are inclusive: with 1 and 3, counts 1 to 3 pass, while 0 or 4 throw
        /// InvalidArraySize; a null list throws ExpectedArrayObject first.
        /// </summary>
        public static void ValidateArray(IList<JsonObject> list, int minValidSize, int maxValidSize) {
            if(list == null) {
                throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedArrayObject);
            } else if((list.Count < minValidSize) || (list.Count > maxValidSize)) {
                throw new JsonObjectException(JsonObjectException.ErrorType.InvalidArraySize);
            }
        }
        /// <summary>
        /// Inclusive bounds as in ValidateArray; a null dictionary throws ExpectedDictionaryObject,
        /// and a count outside the range throws InvalidDictionarySize.
        /// </summary>
        public static void ValidateDictionary(IDictionary<string, JsonObject> dictionary, int minValidSize, int maxValidSize) {
            if(dictionary == null) {
                throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedDictionaryObject);
            } else if((dictionary.Count < minValidSize) || (dictionary.Count > maxValidSize)) {
                throw new JsonObjectException(JsonObjectException.ErrorType.InvalidDictionarySize);
            }
        }
        /// <summary>
        /// Inclusive range check; a value outside it throws InvalidFloatObject.
        /// </summary>
        public static void ValidateFloat(double value, double minValidValue, double maxValidValue) {
            if((value < minValidValue) || (value > maxValidValue)) {
                throw new JsonObjectException(JsonObjectException.ErrorType.InvalidFloatObject);
            }
        }
        /// <summary>
        /// Inclusive range check; e.g. -1 against 0..10 throws InvalidIntegerObject.
        /// </summary>
        public static void ValidateInteger(long value, long minValidValue, long maxValidValue) {
            if((value < minValidValue) || (value > maxValidValue)) {
                throw new JsonObjectException(JsonObjectException.ErrorType.InvalidIntegerObject);
            }
        }
        /// <summary>
        /// Checks string length inclusively; null throws ExpectedStringObject and a length outside
        /// the range throws InvalidStringObject.
        /// </summary>
        public static void ValidateString(string value, int minValidSize, int maxValidSize) {
            if(value == null) {
                throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedStringObject);
            } else if((value.Length < minValidSize) || (value.Length > maxValidSize)) {
                throw new JsonObjectException(JsonObjectException.ErrorType.InvalidStringObject);
            }
        }
        /// <summary>
        /// Unknown is 0 and marks the parser's placeholder that has not been typed yet; Null is the
        /// state of a freshly constructed instance. The parser treats both as having no value.
        /// </summary>
        public enum ObjectType {
            Unknown = 0,
            Null,
            String,
            Integer,
            Float,
            Array,
            Dictionary,
            Boolean
        }
        /// <summary>
        /// Slot indexes into the three-entry array used by UpdateIndexes; Max is the last slot and
        /// bounds its scan loop.
        /// </summary>
        internal enum IndexFindType {
            Integer = 0,
            DoubleQuoteOrBracket,
            TrueFalseOrNull,
            Max = TrueFalseOrNull
        }
        /// <summary>
        /// Token kinds both parsers switch on, and slot indexes into the nine-entry array used by
        /// UpdateIndexesOld.
        /// </summary>
        internal enum FindType {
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
        /// Returns the earliest position of any token kind in data[indexStart..indexEnd] and sets
        /// findType to that kind, or returns -1 when none remains. indexFind keeps each kind's last
        /// position between calls of one parse level; forceUpdate searches every kind again.
        /// </summary>
        internal static int UpdateIndexesOld(string data, int indexStart, int indexEnd, int[] indexFind, bool forceUpdate, ref JsonObject.FindType findType) {
            int indexMatch = -1;
            int c = int.MaxValue, index2, length = indexEnd - indexStart + 1;
            // A kind already marked -1 is not searched again: indexEnd stays fixed and indexStart
            // only moves forward, so a token absent from the earlier range cannot appear in the
            // later one.
            if(false == forceUpdate) {
                // Current match 
                if(-1 != indexFind[(int)FindType.CurlyBracketStart]) {
                    indexFind[(int)FindType.CurlyBracketStart] = data.IndexOf('{', indexStart, length);
                }
                // Current match 
                if(-1 != indexFind[(int)FindType.CurlyBracketEnd]) {
                    indexFind[(int)FindType.CurlyBracketEnd] = data.IndexOf('}', indexStart, length);
                }
                // Current match 
                if(-1 != indexFind[(int)FindType.DoubleQuote]) {
                    indexFind[(int)FindType.DoubleQuote] = data.IndexOf('"', indexStart, length);
                }
                // Current match 
                if(-1 != indexFind[(int)FindType.Integer]) {
                    indexFind[(int)FindType.Integer] = data.IndexOfAny(IntegerChars, indexStart, length);
                }
                // Current match 
                if(-1 != indexFind[(int)FindType.SquareBracketStart]) {
                    indexFind[(int)FindType.SquareBracketStart] = data.IndexOf('[', indexStart, length);
                }
                // Current match 
                if(-1 != indexFind[(int)FindType.SquareBracketEnd]) {
                    indexFind[(int)FindType.SquareBracketEnd] = data.IndexOf(']', indexStart, length);
                }
                // Current match 
                if(-1 != indexFind[(int)FindType.Null]) {
                    indexFind[(int)FindType.Null] = data.IndexOf(NullString, indexStart, length, StringComparison.InvariantCulture);
                }
                // Current match 
                if(-1 != indexFind[(int)FindType.True]) {
                    indexFind[(int)FindType.True] = data.IndexOf(TrueString, indexStart, length, StringComparison.InvariantCulture);
                }
                // Current match 
                if(-1 != indexFind[(int)FindType.False]) {
                    indexFind[(int)FindType.False] = data.IndexOf(FalseString, indexStart, length, StringComparison.InvariantCulture);
                }
            } else {
                indexFind[(int)FindType.CurlyBracketStart] = data.IndexOf('{', indexStart, length);
                indexFind[(int)FindType.CurlyBracketEnd] = data.IndexOf('}', indexStart, length);
                indexFind[(int)FindType.DoubleQuote] = data.IndexOf('"', indexStart, length);
                indexFind[(int)FindType.Integer] = data.IndexOfAny(IntegerChars, indexStart, length);
                indexFind[(int)FindType.SquareBracketStart] = data.IndexOf('[', indexStart, length);
                indexFind[(int)FindType.SquareBracketEnd] = data.IndexOf(']', indexStart, length);
                indexFind[(int)FindType.Null] = data.IndexOf(NullString, indexStart, length, StringComparison.InvariantCulture);
                indexFind[(int)FindType.True] = data.IndexOf(TrueString, indexStart, length, StringComparison.InvariantCulture);
                indexFind[(int)FindType.False] = data.IndexOf(FalseString, indexStart, length, StringComparison.InvariantCulture);
            }
            // The strict comparison keeps the lowest non-negative position and records its slot as
            // the token kind.
            for(int i = 0; i < indexFind.Length; ++i) {
                index2 = indexFind[i];
                // Found new match 
                if((-1 != index2) && (index2 < c)) {
                    c = index2;
                    indexMatch = c;
                    findType = (JsonObject.FindType)i;
                }
            }
            return indexMatch;
        }
        /// <summary>
        /// After a value, skips whitespace and accepts either ',' (returns the index after it) or
        /// the expected closing bracket (returns the index after it and sets stop). Any other
        /// character, including the other kind of closing bracket, throws at once, and reaching
        /// indexEnd without a separator also throws.
        /// </summary>
        internal static int FindItemEndOld(string data, int indexStart, int indexEnd, char closingBracket, ref bool stop) {
            int indexMatch = -1;
            char c = '\0';
            for(; (indexStart <= indexEnd); ++indexStart) {
                c = data[indexStart];
                if(char.IsWhiteSpace(c)) {
                    continue;
                } else if((c == ',') || (c == ']') || (c == '}')) {
                    if(c == closingBracket) {
                        indexMatch = indexStart + 1;
                        stop = true;
                        break;
                    } else if(c == ',') {
                        indexMatch = indexStart + 1;
                        break;
                    }
                }
                throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
            }
            if(-1 == indexMatch) {
                throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
            }
            return indexMatch;
        }
        /// <summary>
        /// Returns the position of the earliest token in data[indexStart..indexEnd] and sets
        /// findType, or returns -1. It does three searches (number start, quote or bracket,
        /// keyword) instead of nine, then works out the exact kind from the character or keyword
        /// found. indexFind carries positions between calls of one parse level, as in
        /// UpdateIndexesOld.
        /// </summary>
        internal static int UpdateIndexes(string data, int indexStart, int indexEnd, int[] indexFind, bool forceUpdate, ref JsonObject.FindType findType) {
            int indexMatch = -1;
            int indexFindType = -1;
            int c = int.MaxValue, index2, length = indexEnd - indexStart + 1;
            Match m = null;
            if(false == forceUpdate) {
                // Current match 
                if(-1 != indexFind[(int)IndexFindType.DoubleQuoteOrBracket]) {
                    indexFind[(int)IndexFindType.DoubleQuoteOrBracket] = data.IndexOfAny(DoubleQuoteOrBracketChars, indexStart, length);
                }
                // Current match 
                if(-1 != indexFind[(int)IndexFindType.Integer]) {
                    indexFind[(int)IndexFindType.Integer] = data.IndexOfAny(IntegerChars, indexStart, length);
                }
                // Current match 
                if(-1 != indexFind[(int)IndexFindType.TrueFalseOrNull]) {
                    // Match with a start and length treats that slice as the whole input, so the ^
                    // anchor applies at indexStart and group 1's length is the offset from there.
                    m = RegexTrueFalseOrNull.Match(data, indexStart, length);
                    indexFind[(int)IndexFindType.TrueFalseOrNull] = m.Success ? indexStart + m.Groups[1].ToString().Length : -1;
                }
            } else {
                indexFind[(int)IndexFindType.DoubleQuoteOrBracket] = data.IndexOfAny(DoubleQuoteOrBracketChars, indexStart, length);
                indexFind[(int)IndexFindType.Integer] = data.IndexOfAny(IntegerChars, indexStart, length);
                m = RegexTrueFalseOrNull.Match(data, indexStart, length);
                indexFind[(int)IndexFindType.TrueFalseOrNull] = m.Success ? indexStart + m.Groups[1].ToString().Length : -1;
            }
            // Character sets of the three searches do not overlap, so positions never tie and the
            // lowest one decides the token.
            for(int i = 0; i <= (int)IndexFindType.Max; ++i) {
                index2 = indexFind[i];
                // Found new, non -1 value
                if((-1 != index2) && (index2 < c)) {
                    c = index2;
                    indexMatch = c;
                    indexFindType = i;
                }
            }
            // When the keyword slot wins, m is always from this call, because a slot not searched
            // this time stays -1 and cannot win.
            if(0 <= indexMatch) {
                switch((IndexFindType)indexFindType) {
                    case JsonObject.IndexFindType.Integer: {
                            findType = JsonObject.FindType.Integer;
                            break;
                        }
                    case JsonObject.IndexFindType.DoubleQuoteOrBracket: {
                            // c now holds the character at the match, so the bracket or quote
                            // found by IndexOfAny can be mapped to its FindType.
                            c = data[indexMatch];
                            switch(c) {
                                case (char)0x22: {
                                        findType = JsonObject.FindType.DoubleQuote;
                                        break;
                                    }
                                case (char)0x7B: {
                                        findType = JsonObject.FindType.CurlyBracketStart;
                                        break;
                                    }
                                case (char)0x7D: {
                                        findType = JsonObject.FindType.CurlyBracketEnd;
                                        break;
                                    }
                                case (char)0x5B: {
                                        findType = JsonObject.FindType.SquareBracketStart;
                                        break;
                                    }
                                case (char)0x5D: {
                                        findType = JsonObject.FindType.SquareBracketEnd;
                                        break;
                                    }
                                default: {
                                        indexMatch = -1;
                                        break;
                                    }
                            }
                            break;
                        }
                    case JsonObject.IndexFindType.TrueFalseOrNull: {
                            // Group 2 holds the matched keyword, which maps directly onto True,
                            // False or Null.
                            switch(m.Groups[2].ToString()) {
                                case JsonObject.TrueString: {
                                        findType = JsonObject.FindType.True;
                                        break;
                                    }
                                case JsonObject.FalseString: {
                                        findType = JsonObject.FindType.False;
                                        break;
                                    }
                                case JsonObject.NullString: {
                                        findType = JsonObject.FindType.Null;
                                        break;
                                    }
                                default: {
                                        indexMatch = -1;
                                        break;
                                    }
                            }
                            break;
                        }
                }
            }
            return indexMatch;
        }
        /// <summary>
        /// Returns the index of the first double quote from indexStart that is not escaped, or -1.
        /// A quote is escaped when an odd number of backslashes stands right before it. Example: a,
        /// backslash, quote has one backslash, so the search continues after it; a, backslash,
        /// backslash, quote has two, so that quote closes the string. A quote at indexStart itself
        /// closes an empty string.
        /// </summary>
        internal static int FindDoubleQuoteEnd(string data, int indexStart, int indexEnd) {
            int indexMatch = -1;
            int c = -1;
            for(; indexStart <= indexEnd; ) {
                c = data.IndexOf('"', indexStart);
                if(0 > c) {
                    break;
                } else if((c == indexStart) || (false == data[c - 1].Equals('\\'))) {
                    indexMatch = c;
                    break;
                } else {
                    int index;
                    bool @value = false;
                    // Counts further backslashes going left from the one before the quote; @value
                    // flips for each, so it is true when the total count is even and the quote is
                    // real.
                    for(index = c - 2; index >= indexStart; ) {
                        if(false == data[index--].Equals('\\')) {
                            break;
                        }
                        @value = !@value;
                    }
                    if(@value) {
                        indexMatch = c;
                        break;
                    } else {
                        // Escaped quote: continue searching just after it.
                        indexStart = c + 1;
                    }
                }
            }
            return indexMatch;
        }
        /// <summary>
        /// After a value, locates the first ',', ']' or '}' in range; only whitespace may come
        /// before it. A comma returns the next index; the expected closing bracket returns the next
        /// index and sets stop. Anything else throws. Example: in "[1 , 2]" after "1" (start 2) the
        /// comma is at 3, the gap " " trims to empty, and 4 is returned.
        /// </summary>
        internal static int FindItemEnd(string data, int indexStart, int indexEnd, char closingBracket, ref bool stop) {
            int indexMatch = -1, c;
            char chrItemEnd;
            string s;
            c = indexEnd - indexStart + 1;
            int i = data.IndexOfAny(ItemEndChars, indexStart, c);
            // c is the gap length before the separator, or -1 when none was found in range.
            c = (i >= indexStart) ? i - indexStart : -1;
            if(0 <= c) {
                s = (0 < c) ? data.Substring(indexStart, c).Trim() : string.Empty;
                if(0 == s.Length) {
                    chrItemEnd = data[i];
                    if(chrItemEnd == ',') {
                        indexMatch = i + 1;
                    } else if(chrItemEnd.Equals(closingBracket)) {
                        indexMatch = i + 1;
                        stop = true;
                    }
                }
            }
            if(-1 == indexMatch) {
                throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
            }
            return indexMatch;
        }
        /// <summary>
        /// Writes compact JSON with no spaces, recursing into children; Unknown falls to the
        /// default branch and prints "null" like Null. Strings and dictionary keys are escaped by
        /// ConvertStringToJson, and numbers use invariant culture so the decimal point never
        /// depends on the current culture.
        /// </summary>
        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            JsonObject jsonObject = null;
            int c = 0;
            int i = 0;
            IList<JsonObject> jsons;
            Dictionary<string, JsonObject> dict;
            switch(_objectType) {
                default: {
                        sb.Append(JsonObject.NullString);
                        break;
                    }
                case ObjectType.Array: {
                        sb.Append('[');
                        jsons = (IList<JsonObject>)_object;
                        c = jsons.Count;
                        for(; i < c; ++i) {
                            jsonObject = jsons[i];
                            if(0 < i) {
                                sb.Append(',');
                            }
                            sb.Append(jsonObject.ToString());
                        }
                        sb.Append(']');
                        break;
                    }
                case ObjectType.Dictionary: {
                        sb.Append('{');
                        dict = (Dictionary<string, JsonObject>)_object;
                        c = dict.Count;
                        foreach(KeyValuePair<string, JsonObject> pair in dict) {
                            if(0 < i++) {
                                sb.Append(',');
                            }
                            sb.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\":{1}", ConvertStringToJson(pair.Key), pair.Value.ToString());
                        }
                        sb.Append('}');
                        break;
                    }
                // FloatFormat, if set, is a standard or custom .NET numeric format string applied
                // to every Float node.
                case ObjectType.Float: {
                        if(_floatFormat == null) {
                            sb.Append(((double)_object).ToString(CultureInfo.InvariantCulture));
                        } else {
                            sb.Append(((double)_object).ToString(_floatFormat, CultureInfo.InvariantCulture));
                        }
                        break;
                    }
                case ObjectType.Integer: {
                        sb.Append(((long)_object).ToString(CultureInfo.InvariantCulture));
                        break;
                    }
                case ObjectType.Null: {
                        sb.Append(JsonObject.NullString);
                        break;
                    }
                case ObjectType.String: {
                        sb.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\"", ConvertStringToJson((string)_object));
                        break;
                    }
                case ObjectType.Boolean: {
                        sb.Append(((bool)_object) ? TrueString : FalseString);
                        break;
                    }
            }
            return sb.ToString();
        }
        /// <summary>
        /// With no bounds any array size passes; only a non-array node throws.
        /// </summary>
        public void ValidateArray() {
            JsonObject.ValidateArray(this.ArrayObject, 0, int.MaxValue);
        }
        public void ValidateArray(int minValidSize) {
            JsonObject.ValidateArray(this.ArrayObject, minValidSize, int.MaxValue);
        }
        public void ValidateArray(int minValidSize, int maxValidSize) {
            JsonObject.ValidateArray(this.ArrayObject, minValidSize, maxValidSize);
        }
        public void ValidateBoolean() {
            if(false == this.IsBoolean) {
                throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedBooleanObject);
            }
        }
        public void ValidateDictionary() {
            JsonObject.ValidateDictionary(this.DictionaryObject, 0, int.MaxValue);
        }
        public void ValidateDictionary(int minValidSize) {
            JsonObject.ValidateDictionary(this.DictionaryObject, minValidSize, int.MaxValue);
        }
        public void ValidateDictionary(int minValidSize, int maxValidSize) {
            JsonObject.ValidateDictionary(this.DictionaryObject, minValidSize, maxValidSize);
        }
        /// <summary>
        /// Defaults to the range 0 to double.MaxValue, so a negative float such as -1.5 throws
        /// InvalidFloatObject.
        /// </summary>
        public void ValidateFloat() {
            this.ValidateFloat(0.0d, double.MaxValue);
        }
        public void ValidateFloat(double maxValidSize) {
            this.ValidateFloat(0.0d, maxValidSize);
        }
        public void ValidateFloat(double minValidSize, double maxValidSize) {
            // Requires an actual Float node: an Integer node throws ExpectedFloatObject even
            // though FloatObject could widen it.
            if(false == this.IsFloat) {
                throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedFloatObject);
            }
            JsonObject.ValidateFloat(this.FloatObject, minValidSize, maxValidSize);
        }
        /// <summary>
        /// Defaults to 0 to long.MaxValue, so any negative integer throws InvalidIntegerObject.
        /// </summary>
        public void ValidateInteger() {
            this.ValidateInteger(0, long.MaxValue);
        }
        public void ValidateInteger(long maxValidSize) {
            this.ValidateInteger(0, maxValidSize);
        }
        public void ValidateInteger(long minValidSize, long maxValidSize) {
            // Requires an actual Integer node before the range check.
            if(false == this.IsInteger) {
                throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedIntegerObject);
            }
            JsonObject.ValidateInteger(this.IntegerObject, minValidSize, maxValidSize);
        }
        public void ValidateNull() {
            if(false == this.IsNull) {
                throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedNull);
            }
        }
        public void ValidateString() {
            this.ValidateString(0, int.MaxValue);
        }
        public void ValidateString(int maxValidSize) {
            this.ValidateString(0, maxValidSize);
        }
        /// <summary>
        /// Requires a String node, then checks its length inclusively.
        /// </summary>
        public void ValidateString(int minValidSize, int maxValidSize) {
            if(false == this.IsString) {
                throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedStringObject);
            }
            JsonObject.ValidateString(this.StringObject, minValidSize, maxValidSize);
        }
        /// <summary>
        /// Sets the tag and checks that the payload fits it. For Array, Dictionary and String a
        /// null value leaves the current payload as it is, and Null or Unknown require a null
        /// value. Integer also accepts DateTime and TimeSpan and stores their Ticks, and String
        /// stores value.ToString() for any non-null value.
        /// </summary>
        public void SetValue(JsonObject.ObjectType objectType, object value) {
            _objectType = objectType;
            switch(_objectType) {
                case ObjectType.Array: {
                        if(value is IList<JsonObject>) {
                            _object = value;
                        } else if(value == null) {
                            break;
                        } else {
                            throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedArrayObject);
                        }
                        break;
                    }
                case ObjectType.Boolean: {
                        if(value is bool) {
                            _object = value;
                        } else {
                            throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedBooleanObject);
                        }
                        break;
                    }
                case ObjectType.Dictionary: {
                        if(value is IDictionary<string, JsonObject>) {
                            _object = value;
                        } else if(value == null) {
                            break;
                        } else {
                            throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedDictionaryObject);
                        }
                        break;
                    }
                case ObjectType.Float: {
                        if(value is double) {
                            _object = value;
                        } else {
                            throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedFloatObject);
                        }
                        break;
                    }
                case ObjectType.Integer: {
                        if(value is long) {
                            _object = value;
                        } else if(value is DateTime) {
                            _object = ((DateTime)value).Ticks;
                        } else if(value is TimeSpan) {
                            _object = ((TimeSpan)value).Ticks;
                        } else {
                            throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedIntegerObject);
                        }
                        break;
                    }
                case ObjectType.Null:
                case ObjectType.Unknown: {
                        if(value != null) {
                            throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedNull);
                        }
                        break;
                    }
                case ObjectType.String: {
                        if(value != null) {
                            _object = value.ToString();
                        }
                        break;
                    }
            }
        }
        /// <summary>
        /// Resets this node to Null, then parses with the nine-search scanner; returns -1 for null
        /// input, as Parse does.
        /// </summary>
        public int ParseOld(string data) {
            _object = null;
            _objectType = JsonObject.ObjectType.Null;
            return (data != null) ? ParseOld(data, 0, data.Length - 1) : -1;
        }
        /// <summary>
        /// Resets this node to Null, then parses the first JSON value in data. Returns the index
        /// just past that value, or -1 for null or empty text or when no token is found. Text after
        /// that index is not examined. Example: "  42 " returns 4 with the node set to Integer 42.
        /// </summary>
        public int Parse(string data) {
            _object = null;
            _objectType = JsonObject.ObjectType.Null;
            return (data != null) ? Parse(data, 0, data.Length - 1) : -1;
        }
        /// <summary>
        /// Deep nesting recurses once per level; checking the stack before each level turns
        /// exhaustion into a JsonObjectException at the current index instead of a stack overflow
        /// that would end the process.
        /// </summary>
        private static void EnsureParseStack(int indexStart) {
            try {
                RuntimeHelpers.EnsureSufficientExecutionStack();
            } catch(InsufficientExecutionStackException) {
                throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
            }
        }
        /// <summary>
        /// Same state machine as Parse, using UpdateIndexesOld for token search and FindItemEndOld
        /// for separators; see Parse for the member and value rules.
        /// </summary>
        private int ParseOld(string data, int indexStart, int indexEnd) {
            if(indexStart > indexEnd) {
                return -1;
            }
            EnsureParseStack(indexStart);
            int indexMatch = -1;
            int i = 0;
            // One slot per FindType, filled on the first pass because cc starts at 0.
            int[] indexFind = new int[9];
            JsonObject.FindType findType = JsonObject.FindType.Integer;
            Match m;
            Dictionary<string, JsonObject> dict = null;
            List<JsonObject> list = null;
            JsonObject json;
            string s;
            bool stop = false;
            int cc = 0;
            while((false == stop) && (indexStart <= indexEnd)) {
                // indexStart jumps to the next token; only the first pass forces a search for
                // every token kind.
                indexStart = UpdateIndexesOld(data, indexStart, indexEnd, indexFind, 0 == cc++, ref findType);
                // No match 
                if(-1 == indexStart) {
                    break;
                }
                if(false == IsNullOrUnknown) {
                    // Dictionary
                    if(this.IsDictionary) {
                        if(findType == JsonObject.FindType.DoubleQuote) {
                            i = FindDoubleQuoteEnd(data, ++indexStart, indexEnd);
                            if((0 < i) && (i > indexStart)) {
                                s = JsonObject.ConvertStringFromJson(data.Substring(indexStart, i - indexStart));
                                indexStart = i + 1;
                                i = data.IndexOf(':', indexStart);
                                if((0 < i) && ((i) <= indexEnd)) {
                                    json = new JsonObject();
                                    indexStart = i + 1;
                                    indexStart = json.ParseOld(data, indexStart, indexEnd);
                                    // Steps over the comma or closing brace after the value; a
                                    // different closing bracket throws.
                                    indexStart = JsonObject.FindItemEndOld(data, indexStart, indexEnd, '}', ref stop);
                                    dict.Add(s, json);
                                    if(stop) {
                                        indexMatch = indexStart;
                                    }
                                } else {
                                    throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                                }
                            } else {
                                throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                            }
                        } else if(findType == JsonObject.FindType.CurlyBracketEnd) {
                            indexMatch = indexStart + 1;
                            stop = true;
                        } else {
                            throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                        }
                        // Array
                    } else {
                        json = new JsonObject(ObjectType.Unknown, null);
                        indexStart = json.ParseOld(data, indexStart, indexEnd);
                        // After each element a comma or ']' must follow, with only whitespace
                        // allowed before it.
                        indexStart = JsonObject.FindItemEndOld(data, indexStart, indexEnd, ']', ref stop);
                        // We ignore empty objects
                        if(ObjectType.Unknown != json.JsonObjectType) {
                            list.Add(json);
                        }
                        if(stop) {
                            indexMatch = indexStart;
                        }
                    }
                } else {
                    switch(findType) {
                        case JsonObject.FindType.Null: {
                                indexMatch = indexStart + JsonObject.NullString.Length;
                                _objectType = JsonObject.ObjectType.Null;
                                _object = null;
                                stop = true;
                                break;
                            }
                        case JsonObject.FindType.True: {
                                indexMatch = indexStart + JsonObject.TrueString.Length;
                                _objectType = JsonObject.ObjectType.Boolean;
                                _object = true;
                                stop = true;
                                break;
                            }
                        case JsonObject.FindType.False: {
                                indexMatch = indexStart + JsonObject.FalseString.Length;
                                _objectType = JsonObject.ObjectType.Boolean;
                                _object = false;
                                stop = true;
                                break;
                            }
                        // Dictionary
                        case JsonObject.FindType.CurlyBracketStart: {
                                dict = new Dictionary<string, JsonObject>();
                                _objectType = JsonObject.ObjectType.Dictionary;
                                _object = dict;
                                ++indexStart;
                                break;
                            }
                        // Array
                        case JsonObject.FindType.SquareBracketStart: {
                                list = new List<JsonObject>();
                                _objectType = JsonObject.ObjectType.Array;
                                _object = list;
                                ++indexStart;
                                break;
                            }
                        // Dictionary and array
                        case JsonObject.FindType.CurlyBracketEnd:
                        case JsonObject.FindType.SquareBracketEnd: {
                                indexMatch = indexStart;
                                stop = true;
                                break;
                            }
                        case JsonObject.FindType.DoubleQuote: {
                                i = FindDoubleQuoteEnd(data, ++indexStart, indexEnd);
                                if(0 < i) {
                                    indexMatch = i + 1;
                                    _objectType = JsonObject.ObjectType.String;
                                    _object = JsonObject.ConvertStringFromJson(data.Substring(indexStart, i - indexStart));
                                    stop = true;
                                } else {
                                    throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                                }
                                break;
                            }
                        case JsonObject.FindType.Integer: {
                                m = RegexIntegerFloatItem.Match(data.Substring(indexStart));
                                if(m.Success) {
                                    s = m.Groups[1].ToString();
                                    Match m2 = RegexIntegerItem.Match(s);
                                    if(m2.Success) {
                                        _objectType = JsonObject.ObjectType.Integer;
                                        _object = long.Parse(s, CultureInfo.InvariantCulture);
                                    } else {
                                        _objectType = JsonObject.ObjectType.Float;
                                        _object = double.Parse(s, CultureInfo.InvariantCulture);
                                    }
                                    indexMatch = indexStart + s.Length;
                                    stop = true;
                                } else {
                                    throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                                }
                                break;
                            }
                    }
                }
            }
            // Finished
            return indexMatch;
        }
        /// <summary>
        /// Parses one value starting at indexStart and returns the index just past it. The node's
        /// type is the state: with no value yet, the first token decides the type, scalars finish
        /// at once, and '{' or '[' switches to member parsing. Members are parsed by recursing into
        /// child nodes, and FindItemEnd then consumes the comma or closing bracket until stop is
        /// set.
        /// </summary>
        private int Parse(string data, int indexStart, int indexEnd) {
            if(indexStart > indexEnd) {
                return -1;
            }
            EnsureParseStack(indexStart);
            int indexMatch = -1;
            int i = 0;
            // Three slots, one per IndexFindType; cc makes the first UpdateIndexes call search all
            // of them.
            int[] indexFind = new int[3];
            JsonObject.FindType findType = JsonObject.FindType.Integer;
            Match m;
            Dictionary<string, JsonObject> dict = null;
            List<JsonObject> list = null;
            JsonObject json;
            string s;
            bool stop = false;
            int cc = 0;
            while((false == stop) && (indexStart <= indexEnd)) {
                // indexStart becomes the position of the next token; -1 means the range has no
                // more tokens.
                indexStart = UpdateIndexes(data, indexStart, indexEnd, indexFind, 0 == cc++, ref findType);
                // No match 
                if(-1 == indexStart) {
                    break;
                }
                if(false == IsNullOrUnknown) {
                    // Dictionary
                    if(this.IsDictionary) {
                        if(findType == JsonObject.FindType.DoubleQuote) {
                            // Skips the opening quote so the key starts right after it.
                            i = FindDoubleQuoteEnd(data, ++indexStart, indexEnd);
                            // i > indexStart also rejects an empty key "", which throws as a
                            // format error.
                            if((0 < i) && (i > indexStart)) {
                                s = JsonObject.ConvertStringFromJson(data.Substring(indexStart, i - indexStart));
                                indexStart = i + 1;
                                // The colon is searched from just after the key; the check only
                                // requires it to lie within the range.
                                i = data.IndexOf(':', indexStart);
                                if((0 < i) && ((i) <= indexEnd)) {
                                    json = new JsonObject();
                                    indexStart = i + 1;
                                    // The child parse returns the index after its value, which is
                                    // where FindItemEnd must find ',' or '}'.
                                    indexStart = json.Parse(data, indexStart, indexEnd);
                                    indexStart = JsonObject.FindItemEnd(data, indexStart, indexEnd, '}', ref stop);
                                    // Dictionary.Add throws ArgumentException on a repeated key,
                                    // so duplicate keys fail with that exception instead of
                                    // JsonObjectException.
                                    dict.Add(s, json);
                                    if(stop) {
                                        indexMatch = indexStart;
                                    }
                                } else {
                                    throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                                }
                            } else {
                                throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                            }
                        } else if(findType == JsonObject.FindType.CurlyBracketEnd) {
                            indexMatch = indexStart + 1;
                            stop = true;
                        } else {
                            throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                        }
                        // Array
                    } else {
                        // Each element starts as an Unknown placeholder. For "[]", the child finds
                        // ']' while still typeless, returns its index without consuming it,
                        // FindItemEnd then consumes it and sets stop, and the still-Unknown
                        // placeholder is discarded, giving an empty array and an end index of 2.
                        json = new JsonObject(ObjectType.Unknown, null);
                        indexStart = json.Parse(data, indexStart, indexEnd);
                        indexStart = JsonObject.FindItemEnd(data, indexStart, indexEnd, ']', ref stop);
                        // We ignore empty objects
                        if(ObjectType.Unknown != json.JsonObjectType) {
                            list.Add(json);
                        }
                        if(stop) {
                            indexMatch = indexStart;
                        }
                    }
                } else {
                    // Typeless state: the token found decides what this node is.
                    switch(findType) {
                        case JsonObject.FindType.Null: {
                                // The end index is the keyword's start plus its length, e.g. 4 for
                                // "null".
                                indexMatch = indexStart + JsonObject.NullString.Length;
                                _objectType = JsonObject.ObjectType.Null;
                                _object = null;
                                stop = true;
                                break;
                            }
                        case JsonObject.FindType.True: {
                                indexMatch = indexStart + JsonObject.TrueString.Length;
                                _objectType = JsonObject.ObjectType.Boolean;
                                _object = true;
                                stop = true;
                                break;
                            }
                        case JsonObject.FindType.False: {
                                indexMatch = indexStart + JsonObject.FalseString.Length;
                                _objectType = JsonObject.ObjectType.Boolean;
                                _object = false;
                                stop = true;
                                break;
                            }
                        // Dictionary
                        case JsonObject.FindType.CurlyBracketStart: {
                                // Opening a container sets the type and moves past the brace,
                                // without setting stop, so the loop goes on to read members with
                                // the member rules.
                                dict = new Dictionary<string, JsonObject>();
                                _objectType = JsonObject.ObjectType.Dictionary;
                                _object = dict;
                                ++indexStart;
                                break;
                            }
                        // Array
                        case JsonObject.FindType.SquareBracketStart: {
                                list = new List<JsonObject>();
                                _objectType = JsonObject.ObjectType.Array;
                                _object = list;
                                ++indexStart;
                                break;
                            }
                        // Dictionary and array
                        case JsonObject.FindType.CurlyBracketEnd:
                        case JsonObject.FindType.SquareBracketEnd: {
                                indexMatch = indexStart;
                                stop = true;
                                break;
                            }
                        case JsonObject.FindType.DoubleQuote: {
                                // Skips the opening quote; for "" the closing quote is at
                                // indexStart, which gives an empty string.
                                i = JsonObject.FindDoubleQuoteEnd(data, ++indexStart, indexEnd);
                                if(0 < i) {
                                    indexMatch = i + 1;
                                    _objectType = JsonObject.ObjectType.String;
                                    _object = JsonObject.ConvertStringFromJson(data.Substring(indexStart, i - indexStart));
                                    stop = true;
                                } else {
                                    throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                                }
                                break;
                            }
                        case JsonObject.FindType.Integer: {
                                // The numeric regex reads from the token to the end of the text;
                                // the value ends where the regex stops. Example: "-7," gives
                                // Integer -7 and an end index 2 past the sign, "3.5e2" gives Float
                                // 350. A lone '-' not followed by digits fails the match, and
                                // digits beyond the long range make long.Parse throw
                                // OverflowException.
                                m = RegexIntegerFloatItem.Match(data.Substring(indexStart));
                                if(m.Success) {
                                    s = m.Groups[1].ToString();
                                    Match m2 = RegexIntegerItem.Match(s);
                                    if(m2.Success) {
                                        _objectType = JsonObject.ObjectType.Integer;
                                        _object = long.Parse(s, CultureInfo.InvariantCulture);
                                    } else {
                                        _objectType = JsonObject.ObjectType.Float;
                                        _object = double.Parse(s, CultureInfo.InvariantCulture);
                                    }
                                    indexMatch = indexStart + s.Length;
                                    stop = true;
                                } else {
                                    // The number-start character did not begin a valid number,
                                    // such as a bare minus sign.
                                    throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                                }
                                break;
                            }
                    }
                }
            }
            // Finished
            return indexMatch;
        }
    }
}
