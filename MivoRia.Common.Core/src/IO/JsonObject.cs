/*
 * Turns JSON text into a tree of JsonObject nodes and writes those nodes as MessagePack. Parse
 * walks the string by index and classifies each character through FindTypeArray. It recurses once
 * for each array element or dictionary value. Each call fills the current node's _objectType and
 * _object and returns the index just past what it consumed, or -1 when it found nothing. ParseOld
 * and ParseOlder keep the same return contract but use their own index-update, quote and item-end
 * helpers. For MessagePack, UpdateBinaryObjectType caches a size class for each value, and two
 * static tables map an ObjectType to a writer and a leading byte to a reader.
 */
#region Using Directives
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Threading;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
#endregion // Using Directives

namespace MivoRia.Common.Core.IO
{
    public partial class JsonObject : BaseVersionedData, IEquatable<JsonObject>, IRandomize
    {
        #region Private Methods

        /// <summary>
        /// Parses one JSON value starting at indexStart into this instance and returns the index
        /// just after it, or -1 if none was found. A container is filled over several passes of the
        /// loop. The first pass reads the opening bracket, and each later pass parses one element
        /// or key/value pair through a fresh child JsonObject. With allowSpaces false, any
        /// whitespace character ends the scan, so the input must be compact. stringType is passed
        /// on to ConvertStringFromJson and to every nested call.
        /// </summary>
        private int Parse(string data, int indexStart, int indexEnd, StringType stringType, bool allowSpaces = false)
        {
            // An empty or inverted range yields no value, and callers treat -1 as failure.
            if (indexStart > indexEnd)
            {
                return -1;
            }

            // Stays -1 unless a branch finishes a value, so a loop that breaks early reports
            // failure.
            var result = -1;
            int indexTemp;
            FindType findType;
            // inBrackets records that '{' was read; whether a string-keyed or byte-keyed
            // dictionary is built is decided later, by the kind of the first key.
            var inBrackets = false;
            Dictionary<string, JsonObject> dictionary = null;
            Dictionary<byte, JsonObject> byteDictionary = null;
            List<JsonObject> list = null;
            JsonObject jsonObject;
            // first separates the pass that reads this value's own opening token from the later
            // passes that read children of an array or object.
            bool foundIt = false, first = true;
            string stringValue;
            while (!foundIt && indexStart <= indexEnd)
            {
                // Characters whose code is above FindTypeArraySize are clamped, so all of them
                // share the table entry at that index.
                findType = FindTypeArray[Math.Min(FindTypeArraySize, data[indexStart])];
                // An unclassified character stops the scan, and the method returns whatever result
                // the last finished step set, which is -1 if there was none.
                if (findType == FindType.Unknown)
                {
                    break;
                }
                if (findType == FindType.WhiteSpace)
                {
                    if (!allowSpaces)
                    {
                        break;
                    }
                    indexStart++;
                    continue;
                }
                // On later passes this node is a container, and the pass reads its next member.
                if (!first)
                {
                    if (inBrackets)
                    {
                        // A quoted key means a string-keyed object; a string key after byte keys
                        // have been read is rejected.
                        if (findType == FindType.DoubleQuote)
                        {
                            if (byteDictionary != null)
                            {
                                throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, ExpectedByteKey, indexStart));
                            }
                            // The dictionary is created on the first string key and stored in
                            // _object at once, so entries added below are reachable through this
                            // node even if a later member throws.
                            if (dictionary == null)
                            {
                                dictionary = new Dictionary<string, JsonObject>();
                                _objectType = ObjectType.Dictionary;
                                _object = dictionary;
                            }
                            // indexStart += 1 skips the opening quote, and FindDoubleQuoteEnd
                            // gives the index of the closing quote. Example: a key "ab" whose
                            // quote sits at 10 has its content at 11 and 12, a closing quote at 13
                            // and a length of 2.
                            if ((indexTemp = FindDoubleQuoteEnd(data, indexStart += 1, indexEnd)) > -1 && indexTemp >= indexStart)
                            {
                                stringValue = ConvertStringFromJson(data, indexStart, indexTemp - indexStart, stringType);
                                indexStart = indexTemp + 1;
                                // The colon is searched for from just after the closing quote; a
                                // colon found past indexEnd counts as missing.
                                if ((indexTemp = data.IndexOf(':', indexStart)) > -1 && indexTemp <= indexEnd)
                                {
                                    jsonObject = new JsonObject();
                                    indexStart = indexTemp + 1;
                                    // The value parses into its own node, and the returned index
                                    // marks where that member ends.
                                    indexStart = jsonObject.Parse(data, indexStart, indexEnd, stringType, allowSpaces);
                                    // Plain indexer assignment, so when a key repeats the last
                                    // value wins.
                                    dictionary[stringValue] = jsonObject;
                                    if (-1 < indexStart)
                                    {
                                        // FindItemEnd moves indexStart over what follows the value
                                        // and sets foundIt once '}' closes the object; otherwise
                                        // the next pass reads another key.
                                        FindItemEnd(data, ref indexStart, '}', ref foundIt, allowSpaces);
                                        if (foundIt)
                                        {
                                            result = indexStart;
                                        }
                                    }
                                    else
                                    {
                                        // The reported position is just past the colon, where the
                                        // value should have started.
                                        throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormatAfter, indexTemp + 1));
                                    }
                                }
                                else
                                {
                                    throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                                }
                            }
                            else
                            {
                                throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                            }
                        }
                        // This is a check for a byte key, then check to see if we need to create a byte dictionary.
                        else if (findType == FindType.Integer && dictionary == null)
                        {
                            if (dictionary != null)
                            {
                                throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, ExpectedStringKey, indexStart));
                            }
                            if (byteDictionary == null)
                            {
                                // A byte-keyed object gets its own node type, ByteDictionary, and
                                // its own dictionary instance.
                                byteDictionary = new Dictionary<byte, JsonObject>();
                                _objectType = ObjectType.ByteDictionary;
                                _object = byteDictionary;
                            }
                            // The key is parsed as an ordinary value by a child node, and only an
                            // Integer result is accepted.
                            jsonObject = new JsonObject(ObjectType.Unknown, null);
                            indexTemp = indexStart;
                            indexStart = jsonObject.Parse(data, indexStart, indexEnd, stringType, allowSpaces);
                            if (ObjectType.Integer == jsonObject.JsonObjectType)
                            {
                                var result2 = jsonObject.IntegerObject;
                                // Keys must lie in 0..255: 255 becomes byte 255, while 256 or -1
                                // throws InvalidByte.
                                if (result2 < byte.MinValue || result2 > byte.MaxValue)
                                {
                                    throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidByte, indexStart));
                                }
                                if ((indexTemp = data.IndexOf(':', indexStart)) > -1 && indexTemp <= indexEnd)
                                {
                                    jsonObject = new JsonObject();
                                    indexStart = indexTemp + 1;
                                    indexStart = jsonObject.Parse(data, indexStart, indexEnd, stringType, allowSpaces);
                                    // As with string keys, a repeated byte key overwrites the
                                    // earlier entry.
                                    byteDictionary[(byte)result2] = jsonObject;
                                    if (-1 < indexStart)
                                    {
                                        FindItemEnd(data, ref indexStart, '}', ref foundIt, allowSpaces);
                                        if (foundIt)
                                        {
                                            result = indexStart;
                                        }
                                    }
                                    else
                                    {
                                        throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormatAfter, indexTemp + 1));
                                    }
                                }
                            }
                            else
                            {
                                throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                            }
                        }
                        else if (findType == FindType.CurlyBracketEnd)
                        {
                            // Reached when '}' stands where a key is expected, as in "{}". The
                            // empty dictionary makes an empty object come out as Dictionary
                            // instead of staying untyped, and result moves past the brace.
                            dictionary = new Dictionary<string, JsonObject>();
                            _objectType = ObjectType.Dictionary;
                            _object = dictionary;
                            result = indexStart + 1;
                            foundIt = true;
                        }
                        else
                        {
                            throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                        }
                        // Skips the first-token switch below; every member path ends here or
                        // throws.
                        continue;
                    }
                    // Array element path. It is reached only after '[' on an earlier pass, because
                    // object members always continue above.
                    jsonObject = new JsonObject(ObjectType.Unknown, null);
                    indexTemp = indexStart;
                    indexStart = jsonObject.Parse(data, indexStart, indexEnd, stringType, allowSpaces);
                    // A child that met only ']' keeps type Unknown and is not added. That is how
                    // "[]" yields an empty list: the child returns the index of ']' and
                    // FindItemEnd then closes the array.
                    if (ObjectType.Unknown != jsonObject.JsonObjectType)
                    {
                        list.Add(jsonObject);
                    }
                    if (-1 < indexStart)
                    {
                        // Same closing logic as for objects, but with ']' as the terminator.
                        FindItemEnd(data, ref indexStart, ']', ref foundIt, allowSpaces);
                        if (foundIt)
                        {
                            result = indexStart;
                        }
                        continue;
                    }
                    // The reported position is where this element began, saved in indexTemp before
                    // the child parse.
                    throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormatAfter, indexTemp));
                }
                // From here on the code handles the first token of this value.
                first = false;
                switch (findType)
                {
                    case FindType.Null:
                        // The position advances by the literal's length: 4 for null and true, 5
                        // for false.
                        result = indexStart + 4;
                        _objectType = ObjectType.Null;
                        _object = null;
                        foundIt = true;
                        break;
                    case FindType.True:
                        result = indexStart + 4;
                        _objectType = ObjectType.Boolean;
                        _object = true;
                        foundIt = true;
                        break;
                    case FindType.False:
                        result = indexStart + 5;
                        _objectType = ObjectType.Boolean;
                        _object = false;
                        foundIt = true;
                        break;
                    case FindType.CurlyBracketStart:
                        // '{' only sets the flag; the dictionary type is decided by the first key
                        // on the next pass.
                        inBrackets = true;
                        ++indexStart;
                        break;
                    case FindType.SquareBracketStart:
                        // '[' creates the list at once, so "[]" is typed Array even with no
                        // elements.
                        list = new List<JsonObject>();
                        _objectType = ObjectType.Array;
                        _object = list;
                        ++indexStart;
                        break;
                    case FindType.CurlyBracketEnd:
                    case FindType.SquareBracketEnd:
                        // A closing bracket as the first token means no value. result points at
                        // the bracket itself, and the type is left unchanged, so the parent sees
                        // Unknown and handles the bracket.
                        result = indexStart;
                        foundIt = true;
                        break;
                    case FindType.DoubleQuote:
                        // For "ab" starting at 0, the content spans 1..2, the closing quote is at
                        // 3 and result is 4, just past it.
                        indexTemp = FindDoubleQuoteEnd(data, indexStart += 1, indexEnd);
                        if (-1 < indexTemp)
                        {
                            result = indexTemp + 1;
                            _objectType = ObjectType.String;
                            _object = ConvertStringFromJson(data, indexStart, indexTemp - indexStart, stringType);
                            foundIt = true;
                        }
                        else
                        {
                            throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                        }
                        break;
                    case FindType.Integer:
                        // Match(data, indexStart) begins at indexStart without copying the rest of
                        // the string; group 1 holds the number text.
                        var match = RegexIntegerFloatItem.Match(data, indexStart);
                        if (match.Success)
                        {
                            stringValue = match.Groups[1].ToString();
                            // Any number text that RegexFloatItem does not match is treated as an
                            // integer.
                            if (!RegexFloatItem.Match(stringValue).Success)
                            {
                                _objectType = ObjectType.Integer;
                                // long.TryParse here uses InvariantCulture, like the float
                                // branch.
                                if (long.TryParse(stringValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out var finalResult))
                                {
                                    _object = finalResult;
                                }
                                else if (ulong.TryParse(stringValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out var finalResult2))
                                {
                                    _object = finalResult2;
                                }
                                else
                                {
                                    throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidInteger, indexStart));
                                }
                            }
                            else
                            {
                                _objectType = ObjectType.Float;
                                // The invariant culture makes '.' the decimal separator whatever
                                // the thread culture is.
                                _object = double.Parse(stringValue, CultureInfo.InvariantCulture);
                            }
                            // Example: "-12.5" starting at 10 gives a result of 15, the index
                            // after the last digit.
                            result = indexStart + stringValue.Length;
                            foundIt = true;
                        }
                        else
                        {
                            throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                        }
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Alternative parser with the same contract as Parse: it returns the index after the value
        /// or -1. UpdateIndexesOld moves indexStart to the next token and sets findType, and a
        /// return of -1 ends the loop. Container context comes from this node's IsNullOrUnknown and
        /// IsDictionary rather than local flags. Strings are always converted with StringType.Any,
        /// and byte-keyed objects are not recognised.
        /// </summary>
        private int ParseOld(string data, int indexStart, int indexEnd)
        {
            if (indexStart > indexEnd)
            {
                return -1;
            }
            var result = -1;
            int indexTemp = 0;
            var findType = FindType.Integer;
            Match match;
            Dictionary<string, JsonObject> dictionary = null;
            List<JsonObject> list = null;
            JsonObject jsonObject;
            bool foundIt = false;
            string stringValue;
            while (!foundIt && indexStart <= indexEnd)
            {
                // findType is passed by ref and replaced on every pass; its initial Integer value
                // only seeds the first call.
                indexStart = UpdateIndexesOld(data, indexStart, indexEnd, ref findType);
                if (-1 == indexStart)
                {
                    break;
                }
                // Once '{' or '[' has given this node a container type, every later pass reads a
                // child.
                if (!IsNullOrUnknown)
                {
                    if (IsDictionary)
                    {
                        if (findType == FindType.DoubleQuote)
                        {
                            if ((indexTemp = FindDoubleQuoteEnd(data, indexStart += 1, indexEnd)) > -1 && indexTemp >= indexStart)
                            {
                                stringValue = ConvertStringFromJson(data, indexStart, indexTemp - indexStart, StringType.Any);
                                indexStart = indexTemp + 1;
                                if ((indexTemp = data.IndexOf(':', indexStart)) > -1 && indexTemp <= indexEnd)
                                {
                                    jsonObject = new JsonObject();
                                    indexStart = indexTemp + 1;
                                    indexStart = jsonObject.ParseOld(data, indexStart, indexEnd);
                                    // FindItemEndOld returns the next index directly instead of
                                    // updating it by ref, and sets foundIt when '}' is reached.
                                    indexStart = FindItemEndOld(data, indexStart, indexEnd, '}', ref foundIt);
                                    // Indexer assignment, so a repeated key keeps its last value.
                                    dictionary[stringValue] = jsonObject;
                                    if (foundIt)
                                    {
                                        result = indexStart;
                                    }
                                }
                                else
                                {
                                    throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                                }
                            }
                            else
                            {
                                throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                            }
                        }
                        else if (findType == FindType.CurlyBracketEnd)
                        {
                            // '}' in key position ends the object; the empty dictionary was
                            // already created when '{' was read.
                            result = indexStart + 1;
                            foundIt = true;
                        }
                        else
                        {
                            throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                        }
                        continue;
                    }
                    jsonObject = new JsonObject(ObjectType.Unknown, null);
                    indexStart = jsonObject.ParseOld(data, indexStart, indexEnd);
                    indexStart = FindItemEndOld(data, indexStart, indexEnd, ']', ref foundIt);
                    // As in Parse, a child that found only the closing bracket stays Unknown and
                    // is skipped.
                    if (ObjectType.Unknown != jsonObject.JsonObjectType)
                    {
                        list.Add(jsonObject);
                    }
                    if (foundIt)
                    {
                        result = indexStart;
                    }
                    continue;
                }
                switch (findType)
                {
                    case FindType.Null:
                        result = indexStart + 4;
                        _objectType = ObjectType.Null;
                        _object = null;
                        foundIt = true;
                        break;
                    case FindType.True:
                        result = indexStart + 4;
                        _objectType = ObjectType.Boolean;
                        _object = true;
                        foundIt = true;
                        break;
                    case FindType.False:
                        result = indexStart + 5;
                        _objectType = ObjectType.Boolean;
                        _object = false;
                        foundIt = true;
                        break;
                    case FindType.CurlyBracketStart:
                        // Unlike Parse, '{' builds the string-keyed dictionary immediately, and
                        // that is what makes IsDictionary true for the following passes.
                        dictionary = new Dictionary<string, JsonObject>();
                        _objectType = ObjectType.Dictionary;
                        _object = dictionary;
                        ++indexStart;
                        break;
                    case FindType.SquareBracketStart:
                        list = new List<JsonObject>();
                        _objectType = ObjectType.Array;
                        _object = list;
                        ++indexStart;
                        break;
                    case FindType.CurlyBracketEnd:
                    case FindType.SquareBracketEnd:
                        result = indexStart;
                        foundIt = true;
                        break;
                    case FindType.DoubleQuote:
                        indexTemp = FindDoubleQuoteEnd(data, indexStart += 1, indexEnd);
                        if (-1 < indexTemp)
                        {
                            result = indexTemp + 1;
                            _objectType = ObjectType.String;
                            _object = ConvertStringFromJson(data, indexStart, indexTemp - indexStart, StringType.Any);
                            foundIt = true;
                        }
                        else
                        {
                            throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                        }
                        break;
                    case FindType.Integer:
                        match = RegexIntegerFloatItem.Match(data, indexStart);
                        if (match.Success)
                        {
                            stringValue = match.Groups[1].ToString();
                            // Here only text matching RegexIntegerItem is an integer, and it is
                            // read by long.Parse alone, so an integer beyond long's range makes
                            // long.Parse throw OverflowException.
                            if (RegexIntegerItem.Match(stringValue).Success)
                            {
                                _objectType = ObjectType.Integer;
                                _object = long.Parse(stringValue, NumberStyles.Integer, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                _objectType = ObjectType.Float;
                                _object = double.Parse(stringValue, CultureInfo.InvariantCulture);
                            }
                            result = indexStart + stringValue.Length;
                            foundIt = true;
                        }
                        else
                        {
                            throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                        }
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Another variant with the same return contract. UpdateIndexesOlder receives a three-slot
        /// scratch array and the first flag on each pass. Quote search and unescaping use the Old
        /// helpers on Substring copies, and literal lengths come from the NullString, TrueString
        /// and FalseString constants.
        /// </summary>
        private int ParseOlder(string data, int indexStart, int indexEnd)
        {
            if (indexStart > indexEnd)
            {
                return -1;
            }
            var result = -1;
            int indexTemp = 0;
            // Allocated once per call and passed to UpdateIndexesOlder on every pass of the loop.
            var indexTemps = new int[3];
            var findType = FindType.Integer;
            Match match;
            Dictionary<string, JsonObject> dictionary = null;
            List<JsonObject> list = null;
            JsonObject jsonObject;
            bool foundIt = false, first = true;
            string stringValue;
            while (!foundIt && indexStart <= indexEnd)
            {
                indexStart = UpdateIndexesOlder(data, indexStart, indexEnd, indexTemps, first, ref findType);
                if (-1 == indexStart)
                {
                    break;
                }
                // Cleared after the first token, so later UpdateIndexesOlder calls know they are
                // inside a value.
                first = false;
                if (!IsNullOrUnknown)
                {
                    if (IsDictionary)
                    {
                        if (findType == FindType.DoubleQuote)
                        {
                            if ((indexTemp = FindDoubleQuoteEndOld(data, indexStart += 1, indexEnd)) > -1 && indexTemp >= indexStart)
                            {
                                // The key text is copied out with Substring before
                                // ConvertStringFromJsonOld unescapes it.
                                stringValue = ConvertStringFromJsonOld(data.Substring(indexStart, indexTemp - indexStart));
                                indexStart = indexTemp + 1;
                                if ((indexTemp = data.IndexOf(':', indexStart)) > -1 && indexTemp <= indexEnd)
                                {
                                    jsonObject = new JsonObject();
                                    indexStart = indexTemp + 1;
                                    indexStart = jsonObject.ParseOlder(data, indexStart, indexEnd);
                                    indexStart = FindItemEndOlder(data, indexStart, indexEnd, '}', ref foundIt);
                                    dictionary[stringValue] = jsonObject;
                                    if (foundIt)
                                    {
                                        result = indexStart;
                                    }
                                }
                                else
                                {
                                    throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                                }
                            }
                            else
                            {
                                throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                            }
                        }
                        else if (findType == FindType.CurlyBracketEnd)
                        {
                            result = indexStart + 1;
                            foundIt = true;
                        }
                        else
                        {
                            throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                        }
                        continue;
                    }
                    jsonObject = new JsonObject(ObjectType.Unknown, null);
                    indexStart = jsonObject.ParseOlder(data, indexStart, indexEnd);
                    indexStart = FindItemEndOlder(data, indexStart, indexEnd, ']', ref foundIt);
                    if (ObjectType.Unknown != jsonObject.JsonObjectType)
                    {
                        list.Add(jsonObject);
                    }
                    if (foundIt)
                    {
                        result = indexStart;
                    }
                    continue;
                }
                switch (findType)
                {
                    case FindType.Null:
                        // Advances by the length of the matching literal constant.
                        result = indexStart + NullString.Length;
                        _objectType = ObjectType.Null;
                        _object = null;
                        foundIt = true;
                        break;
                    case FindType.True:
                        result = indexStart + TrueString.Length;
                        _objectType = ObjectType.Boolean;
                        _object = true;
                        foundIt = true;
                        break;
                    case FindType.False:
                        result = indexStart + FalseString.Length;
                        _objectType = ObjectType.Boolean;
                        _object = false;
                        foundIt = true;
                        break;
                    case FindType.CurlyBracketStart:
                        dictionary = new Dictionary<string, JsonObject>();
                        _objectType = ObjectType.Dictionary;
                        _object = dictionary;
                        ++indexStart;
                        break;
                    case FindType.SquareBracketStart:
                        list = new List<JsonObject>();
                        _objectType = ObjectType.Array;
                        _object = list;
                        ++indexStart;
                        break;
                    case FindType.CurlyBracketEnd:
                    case FindType.SquareBracketEnd:
                        result = indexStart;
                        foundIt = true;
                        break;
                    case FindType.DoubleQuote:
                        indexTemp = FindDoubleQuoteEndOld(data, indexStart += 1, indexEnd);
                        if (-1 < indexTemp)
                        {
                            result = indexTemp + 1;
                            _objectType = ObjectType.String;
                            _object = ConvertStringFromJsonOld(data.Substring(indexStart, indexTemp - indexStart));
                            foundIt = true;
                        }
                        else
                        {
                            throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                        }
                        break;
                    case FindType.Integer:
                        // Substring(indexStart) copies everything from indexStart to the end of
                        // data before matching, so each number costs time in proportion to the
                        // remaining input.
                        match = RegexIntegerFloatItemOld.Match(data.Substring(indexStart));
                        if (match.Success)
                        {
                            stringValue = match.Groups[1].ToString();
                            if (RegexIntegerItem.Match(stringValue).Success)
                            {
                                _objectType = ObjectType.Integer;
                                _object = long.Parse(stringValue, NumberStyles.Integer, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                _objectType = ObjectType.Float;
                                _object = double.Parse(stringValue, CultureInfo.InvariantCulture);
                            }
                            result = indexStart + stringValue.Length;
                            foundIt = true;
                        }
                        else
                        {
                            throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                        }
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Chooses the narrowest MessagePack size class for the current value and caches it in
        /// _binaryObjectType. It runs only while that field is None; once a class is chosen it
        /// stays until the field is reset to None.
        /// </summary>
        private void UpdateBinaryObjectType()
        {
            if (BinaryObjectType.None != _binaryObjectType)
            {
                return;
            }
            switch (_objectType)
            {
                case ObjectType.Array:
                    var tempList = (IList<JsonObject>)_object;
                    // A null list counts as 0 items and gets Array1. A list of 256 or more items
                    // goes straight to Array4, with no two-byte tier; dictionaries follow the same
                    // rule.
                    var tempCount = tempList != null ? tempList.Count : 0;
                    if (tempCount <= byte.MaxValue)
                    {
                        _binaryObjectType = BinaryObjectType.Array1;
                    }
                    else
                    {
                        _binaryObjectType = BinaryObjectType.Array4;
                    }
                    break;
                case ObjectType.Boolean:
                    _binaryObjectType = BinaryObjectType.Boolean;
                    break;
                case ObjectType.Binary:
                    var tempBinary = (byte[])_object;
                    var tempLength = tempBinary != null ? tempBinary.Length : 0;
                    // Examples: 200 bytes gives ByteArray1, 1000 gives ByteArray2 and 70000 gives
                    // ByteArray4. A null array counts as length 0.
                    if (tempLength <= byte.MaxValue)
                    {
                        _binaryObjectType = BinaryObjectType.ByteArray1;
                    }
                    else if (tempLength <= ushort.MaxValue)
                    {
                        _binaryObjectType = BinaryObjectType.ByteArray2;
                    }
                    else
                    {
                        _binaryObjectType = BinaryObjectType.ByteArray4;
                    }
                    break;
                case ObjectType.Dictionary:
                    var tempDictionary = (IDictionary<string, JsonObject>)_object;
                    var tempCount2 = tempDictionary != null ? tempDictionary.Count : 0;
                    if (tempCount2 <= byte.MaxValue)
                    {
                        _binaryObjectType = BinaryObjectType.Dictionary1;
                    }
                    else
                    {
                        _binaryObjectType = BinaryObjectType.Dictionary4;
                    }
                    break;
                case ObjectType.Float:
                    // A boxed float gets the 4-byte class; anything else, such as the double
                    // produced by Parse, gets 8 bytes.
                    if (_object is float)
                    {
                        _binaryObjectType = BinaryObjectType.Float4;
                    }
                    else
                    {
                        _binaryObjectType = BinaryObjectType.Float8;
                    }
                    break;
                case ObjectType.Integer:
                    // Signed values are sized by the sbyte, short and int ranges: 100 gives
                    // Integer1, -200 gives Integer2, 40000 gives Integer4 and 3000000000 gives
                    // Integer8.
                    if (_object is long)
                    {
                        var result = (long)_object;
                        if (sbyte.MinValue <= result && sbyte.MaxValue >= result)
                        {
                            _binaryObjectType = BinaryObjectType.Integer1;
                        }
                        else if (short.MinValue <= result && short.MaxValue >= result)
                        {
                            _binaryObjectType = BinaryObjectType.Integer2;
                        }
                        else if (int.MinValue <= result && int.MaxValue >= result)
                        {
                            _binaryObjectType = BinaryObjectType.Integer4;
                        }
                        else
                        {
                            _binaryObjectType = BinaryObjectType.Integer8;
                        }
                    }
                    else
                    {
                        // Any Integer payload that is not a long is cast to ulong, the other type
                        // Parse stores. Unsigned ranges apply here, so ulong 200 gives Integer1,
                        // while long 200 gives Integer2.
                        var result = (ulong)_object;
                        if (byte.MaxValue >= result)
                        {
                            _binaryObjectType = BinaryObjectType.Integer1;
                        }
                        else if (ushort.MaxValue >= result)
                        {
                            _binaryObjectType = BinaryObjectType.Integer2;
                        }
                        else if (uint.MaxValue >= result)
                        {
                            _binaryObjectType = BinaryObjectType.Integer4;
                        }
                        else
                        {
                            _binaryObjectType = BinaryObjectType.Integer8;
                        }
                    }
                    break;
                case ObjectType.String:
                    var temp = (string)_object;
                    var tempLength2 = temp != null ? temp.Length : 0;
                    // Thresholds are on character count: up to 255 gives String1, up to 32767
                    // gives String2, and anything longer gives String4.
                    if (tempLength2 <= byte.MaxValue)
                    {
                        _binaryObjectType = BinaryObjectType.String1;
                    }
                    else if (tempLength2 <= short.MaxValue)
                    {
                        _binaryObjectType = BinaryObjectType.String2;
                    }
                    else
                    {
                        _binaryObjectType = BinaryObjectType.String4;
                    }
                    break;
                // Unknown, and any type without its own case here, including ByteDictionary, gets
                // Null.
                case ObjectType.Unknown:
                default:
                    _binaryObjectType = BinaryObjectType.Null;
                    break;
            }
        }

        /// <summary>
        /// Resets the value to JSON null and leaves _binaryObjectType unchanged.
        /// </summary>
        private void SetNullObjectType()
        {
            _object = null;
            _objectType = ObjectType.Null;
        }
        #endregion // Private Methods

        #region Public Properties

        /// <summary>
        /// Any byte is accepted and stored as-is in _extensionType.
        /// </summary>
        public byte ExtensionType
        {
            get
            {
                return _extensionType;
            }
            set
            {
                _extensionType = value;
            }
        }

        #endregion // Public Properties

        #region Private Static Methods

        /// <summary>
        /// Fills the writer table, indexed by the byte value of ObjectType.
        /// WriteMessagePackViaDelegate indexes this table with _objectType, so the table must be
        /// filled before that method is called.
        /// </summary>
        private static void PrepareWriteMessagePackDelegates()
        {
            ArrayWriteMessagePackDelegates[(byte)ObjectType.Array] = new WriteDelegate(WriteMessagePackArray);
            ArrayWriteMessagePackDelegates[(byte)ObjectType.Binary] = new WriteDelegate(WriteMessagePackBinary);
            ArrayWriteMessagePackDelegates[(byte)ObjectType.Boolean] = new WriteDelegate(WriteMessagePackBoolean);
            ArrayWriteMessagePackDelegates[(byte)ObjectType.Dictionary] = new WriteDelegate(WriteMessagePackDictionary);
            ArrayWriteMessagePackDelegates[(byte)ObjectType.Float] = new WriteDelegate(WriteMessagePackFloat);
            ArrayWriteMessagePackDelegates[(byte)ObjectType.Null] = new WriteDelegate(WriteMessagePackNil);
            ArrayWriteMessagePackDelegates[(byte)ObjectType.Integer] = new WriteDelegate(WriteMessagePackInteger);
            ArrayWriteMessagePackDelegates[(byte)ObjectType.String] = new WriteDelegate(WriteMessagePackString);
            // Unknown is written as nil, the same as Null.
            ArrayWriteMessagePackDelegates[(byte)ObjectType.Unknown] = new WriteDelegate(WriteMessagePackNil);
            ArrayWriteMessagePackDelegates[(byte)ObjectType.ByteDictionary] = new WriteDelegate(WriteMessagePackByteDictionary);
        }

        /// <summary>
        /// Fills the reader table, indexed by a MessagePack leading byte, so a single lookup on the
        /// first byte of an item selects its reader.
        /// </summary>
        private static void PrepareReadMessagePackDelegates()
        {
            int index;
            // 0x00 to 0x7f are positive fixints, where the byte itself is the value.
            for (index = 0; index <= 0x7f; index++)
            {
                ArrayReadMessagePackDelegates[index] = new ReadDelegate(ReadMessagePackFixIntPositive);
            }
            for (index = FindTypeArraySize; index < 0x90; index++)
            {
                ArrayReadMessagePackDelegates[index] = new ReadDelegate(ReadMessagePackFixMap);
            }
            // 0x90 to 0x9f are fixarray headers, whose low four bits give the element count.
            for (index = 0x90; index < 0xa0; index++)
            {
                ArrayReadMessagePackDelegates[index] = new ReadDelegate(ReadMessagePackFixArray);
            }
            // 0xa0 to 0xbf are fixstr headers, whose low five bits give the byte length.
            for (index = 0xa0; index < 0xc0; index++)
            {
                ArrayReadMessagePackDelegates[index] = new ReadDelegate(ReadMessagePackFixStr);
            }
            ArrayReadMessagePackDelegates[0xc0] = new ReadDelegate(ReadMessagePackNil);
            // 0xc1 is never used by the format; here it is read as nil rather than rejected.
            ArrayReadMessagePackDelegates[0xc1] = new ReadDelegate(ReadMessagePackNil);
            ArrayReadMessagePackDelegates[0xc2] = new ReadDelegate(ReadMessagePackFalse);
            ArrayReadMessagePackDelegates[0xc3] = new ReadDelegate(ReadMessagePackTrue);
            ArrayReadMessagePackDelegates[0xc4] = new ReadDelegate(ReadMessagePackBin8);
            ArrayReadMessagePackDelegates[0xc5] = new ReadDelegate(ReadMessagePackBin16);
            ArrayReadMessagePackDelegates[0xc6] = new ReadDelegate(ReadMessagePackBin32);
            ArrayReadMessagePackDelegates[0xc7] = new ReadDelegate(ReadMessagePackExt8);
            ArrayReadMessagePackDelegates[0xc8] = new ReadDelegate(ReadMessagePackExt16);
            ArrayReadMessagePackDelegates[0xc9] = new ReadDelegate(ReadMessagePackExt32);
            ArrayReadMessagePackDelegates[0xca] = new ReadDelegate(ReadMessagePackFloat32);
            ArrayReadMessagePackDelegates[0xcb] = new ReadDelegate(ReadMessagePackFloat64);
            ArrayReadMessagePackDelegates[0xcc] = new ReadDelegate(ReadMessagePackUInt8);
            ArrayReadMessagePackDelegates[0xcd] = new ReadDelegate(ReadMessagePackUInt16);
            ArrayReadMessagePackDelegates[0xce] = new ReadDelegate(ReadMessagePackUInt32);
            ArrayReadMessagePackDelegates[0xcf] = new ReadDelegate(ReadMessagePackUInt64);
            ArrayReadMessagePackDelegates[0xd0] = new ReadDelegate(ReadMessagePackInt8);
            ArrayReadMessagePackDelegates[0xd1] = new ReadDelegate(ReadMessagePackInt16);
            ArrayReadMessagePackDelegates[0xd2] = new ReadDelegate(ReadMessagePackInt32);
            ArrayReadMessagePackDelegates[0xd3] = new ReadDelegate(ReadMessagePackInt64);
            ArrayReadMessagePackDelegates[0xd4] = new ReadDelegate(ReadMessagePackFixExt1);
            ArrayReadMessagePackDelegates[0xd5] = new ReadDelegate(ReadMessagePackFixExt2);
            ArrayReadMessagePackDelegates[0xd6] = new ReadDelegate(ReadMessagePackFixExt4);
            ArrayReadMessagePackDelegates[0xd7] = new ReadDelegate(ReadMessagePackFixExt8);
            ArrayReadMessagePackDelegates[0xd8] = new ReadDelegate(ReadMessagePackFixExt16);
            ArrayReadMessagePackDelegates[0xd9] = new ReadDelegate(ReadMessagePackStr8);
            ArrayReadMessagePackDelegates[0xda] = new ReadDelegate(ReadMessagePackStr16);
            ArrayReadMessagePackDelegates[0xdb] = new ReadDelegate(ReadMessagePackStr32);
            ArrayReadMessagePackDelegates[0xdc] = new ReadDelegate(ReadMessagePackArray16);
            ArrayReadMessagePackDelegates[0xdd] = new ReadDelegate(ReadMessagePackArray32);
            ArrayReadMessagePackDelegates[0xde] = new ReadDelegate(ReadMessagePackMap16);
            ArrayReadMessagePackDelegates[0xdf] = new ReadDelegate(ReadMessagePackMap32);
            // 0xe0 to 0xff are negative fixints, covering -32 to -1.
            for (index = 0xe0; index <= 0xff; index++)
            {
                ArrayReadMessagePackDelegates[index] = new ReadDelegate(ReadMessagePackFixIntNegative);
            }
        }

        #endregion // Private Static Methods

        #region Public Methods

        /// <summary>
        /// Switch-based writer with the same routing per type as the delegate table; Null, Unknown
        /// and any other unmatched type fall through to WriteMessagePackNil.
        /// </summary>
        public void WriteMessagePack(BinaryWriter w)
        {
            switch (_objectType)
            {
                case ObjectType.Array:
                    WriteMessagePackArray(w, this);
                    break;
                case ObjectType.Boolean:
                    WriteMessagePackBoolean(w, this);
                    break;
                case ObjectType.Binary:
                    WriteMessagePackBinary(w, this);
                    break;
                case ObjectType.Dictionary:
                    WriteMessagePackDictionary(w, this);
                    break;
                case ObjectType.Float:
                    WriteMessagePackFloat(w, this);
                    break;
                case ObjectType.Integer:
                    WriteMessagePackInteger(w, this);
                    break;
                case ObjectType.String:
                    WriteMessagePackString(w, this);
                    break;
                case ObjectType.ByteDictionary:
                    WriteMessagePackByteDictionary(w, this);
                    break;
                default:
                    WriteMessagePackNil(w);
                    break;
            }
        }

        /// <summary>
        /// Dispatches through the table filled by PrepareWriteMessagePackDelegates, using
        /// _objectType's byte value as the index.
        /// </summary>
        public void WriteMessagePackViaDelegate(BinaryWriter w)
        {
            ArrayWriteMessagePackDelegates[(byte)_objectType](w, this);
        }

        public static void WriteMessagePackNil(BinaryWriter w)
        {
            // 0xc0 is the MessagePack nil marker; 0xc2 and 0xc3 below are false and true.
            w.Write((byte)0xc0);
        }

        public static void WriteMessagePackFalse(BinaryWriter w)
        {
            w.Write((byte)0xc2);
        }

        public static void WriteMessagePackTrue(BinaryWriter w)
        {
            w.Write((byte)0xc3);
        }

        public void WriteMessagePackBin8(BinaryWriter w)
        {
            var binary = BinaryObject;
            // The length is clamped to 255, the bin 8 maximum, so a 300-byte array is passed with
            // length 255. A null BinaryObject is passed with length 0.
            var length = binary != null ? (byte)Math.Min(byte.MaxValue, binary.Length) : (byte)0;
            WriteMessagePackBin8(w, binary, length);
        }

        #endregion // Public Methods
    }
}
