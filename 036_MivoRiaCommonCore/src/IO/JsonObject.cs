/*
 * Builds and serializes a tree of JsonObject nodes, each holding its kind in _objectType and its
 * value in _object. Parse, ParseOld and ParseOlder each read one JSON value from a character
 * range. Each calls itself on a fresh node for every array element or dictionary value, and
 * returns the index just past what it consumed, or -1. UpdateBinaryObjectType then picks a
 * size-graded binary code for a node from its kind and length. The MessagePack part fills two
 * static delegate tables, one keyed by lead byte for reading and one keyed by object kind for
 * writing; the writing table must be prepared before the delegate-based writer runs.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;
using System.Web;
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.Reflection;
using MivoRia.Common.Core.Randomize;
using System.Diagnostics.Contracts;


namespace MivoRia.Common.Core.IO
    {
    /// <summary>
    /// JSON object
    /// </summary>
    public partial class JsonObject : BaseVersionedData, IEquatable< JsonObject >, IRandomize
        {
        #region |  P a r s i n g |

        /// <summary>
        /// Parses the specified data starting from the specified starting index, ending at the specified ending index, 
        /// and returns the ending successful parse index.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="indexStart">The starting index.</param>
        /// <param name="indexEnd">The ending index.</param>
        /// <returns>Index representing an ending successful parse index, or -1 if unable to successfully parse.</returns>
        /// <exception cref="JsonObjectException">Invalid format was found in the JSON object.</exception>
        private int Parse( string data, int indexStart, int indexEnd, StringType stringType, bool allowSpaces = false )
            {
            // An empty or inverted range gives -1 without touching the node, the same value
            // callers get for any failed parse; a nested call that returns -1 makes its caller
            // throw with the position of the failed value.
            if ( indexStart > indexEnd ) return ( -1 );

            // Stays -1 unless a branch completes a value or closes a container, so every exit from
            // the loop by break, or by running past indexEnd before finishing, reports failure to
            // the caller.
            int indexEndSuccessful = -1;
            int indexTemp          = 0;
            FindType typeFound     = FindType.Unknown;

            // True until the first significant character has been read, and that character fixes
            // what this node is. Scalars and a bare closing bracket set isDone on that first pass,
            // so only '{' and '[' ever lead into the member branch on later passes.
            bool isFirst            = true;
            bool isDone             = false;
            bool isDictionary       = false;

            // At most one of these two is created per node: the kind of the first key decides, and
            // a key of the other kind later on throws.
            Dictionary< string, JsonObject > dictionary     = null;
            Dictionary< byte, JsonObject >   dictionaryByte = null;

            List< JsonObject > list = null;

            // Each pass handles one token: either the first-pass switch below, or one key/value
            // pair, or one array element, with each pair or element handing its following text to
            // FindItemEnd.
            while ( !isDone && indexStart <= indexEnd )
                {
                //find what type this item is
                typeFound = ( FindType ) FindTypeArray[Math.Min( FindTypeArraySize, ( int ) data[indexStart] )];

                // The table lookup just above clamps the character code with Math.Min, so every
                // character whose code is at or above FindTypeArraySize reads the entry at that
                // single index. A character classed Unknown stops the loop, which then returns -1
                // because nothing has completed yet.
                if ( FindType.Unknown == typeFound )
                    {
                    break;
                    }

                if ( FindType.WhiteSpace == typeFound )
                    {
                    // With allowSpaces false, whitespace wherever this loop looks, including
                    // between tokens, ends the parse with -1. The flag is passed to every nested
                    // Parse and to FindItemEnd, so one setting governs the whole document.
                    if ( false == allowSpaces ) break;

                    ++indexStart;
                    continue;
                    }

                //is this still the first time through?
                if ( false == isFirst )
                    {
                    //parsing a dictionary means item pairs of strings and json objects, otherwise just entire json objects
                    if ( isDictionary )
                        {
                        //find what type the key is
                        if ( typeFound == FindType.DoubleQuote )
                            {
                            // A quoted key after byte keys have been stored throws
                            // ExpectedByteKey, reported at the opening quote.
                            if ( dictionaryByte != null ) throw new JsonObjectException( string.Format( CultureInfo.InvariantCulture , ExpectedByteKey , indexStart ) );

                            //change the dictionary type
                            if ( dictionary == null )
                                {
                                // The string dictionary is created lazily by the first quoted key,
                                // which is what types this node as ObjectType.Dictionary; '{' on
                                // its own only sets isDictionary.
                                dictionary        = new Dictionary< string, JsonObject >( );
                                _objectType = JsonObject.ObjectType.Dictionary;
                                _object           = dictionary;
                                }

                            //get ending index of the key
                            indexTemp = FindDoubleQuoteEnd( data , ++indexStart , indexEnd );
                            // The key runs from just past the opening quote to the index
                            // FindDoubleQuoteEnd returns. Equality is allowed, so an empty key
                            // passes with length 0, while a negative result throws InvalidFormat.
                            if ( -1 < indexTemp && false == ( indexTemp < indexStart ) )
                                {
                                //get item's key
                                string itemKey = ConvertStringFromJson( data , indexStart , indexTemp - indexStart , stringType );

                                //find the start of the item's value
                                indexStart = indexTemp + 1;
                                // IndexOf scans from just past the key's closing quote through the
                                // rest of the whole string, so its result is checked against
                                // indexEnd before use; a colon found only beyond indexEnd, or none
                                // at all, throws InvalidFormat.
                                indexTemp  = data.IndexOf( ':' , indexStart );
                                if ( -1 < indexTemp && false == ( indexTemp > indexEnd ) )
                                    {
                                    //get item's value and add to dictionary
                                    var item = new JsonObject( );
                                    // The value starts right after the colon and is parsed into
                                    // its own node, which is stored under the key before the
                                    // nested result is checked. A repeated key overwrites the
                                    // earlier entry, so the last duplicate wins.
                                    indexStart = indexTemp + 1;

                                    //parse the items and get ending index (including any subsequent parsing)
                                    indexStart = item.Parse( data , indexStart , indexEnd , stringType , allowSpaces );
                                    //set the item
                                    dictionary[itemKey] = item;

                                    //find current item's end
                                    if ( -1 < indexStart )
                                        {
                                        // FindItemEnd updates indexStart and isDone by reference,
                                        // with '}' as this container's closing character. When
                                        // isDone comes back true the updated index becomes this
                                        // node's end; otherwise the next pass reads another key
                                        // from the updated index.
                                        FindItemEnd( data , ref indexStart , '}' , ref isDone , allowSpaces );

                                        //see if this is the last item in the dictionary
                                        if ( isDone ) indexEndSuccessful = indexStart;
                                        }
                                    else
                                        {
                                        // The reported position is indexTemp + 1, the first
                                        // character after the colon, where the failed value began.
                                        throw new JsonObjectException( string.Format( CultureInfo.InvariantCulture , InvalidFormatAfter , indexTemp + 1 ) );
                                        }
                                    }
                                else
                                    {
                                    // Reached when no colon follows the key within indexEnd;
                                    // indexStart here already points just past the key's closing
                                    // quote.
                                    throw new JsonObjectException( string.Format( CultureInfo.InvariantCulture , InvalidFormat , indexStart ) );
                                    }
                                }
                            else
                                {
                                // Reached when the key's closing quote is not found; the position
                                // given is just past the opening quote.
                                throw new JsonObjectException( string.Format( CultureInfo.InvariantCulture , InvalidFormat , indexStart ) );
                                }
                            }
                        else if ( FindType.Integer == typeFound && null == dictionary )
                            {
                            // This branch runs only while no string key has been stored, because
                            // its condition requires dictionary to be null; an integer-looking key
                            // after a string key falls through to the final else and throws
                            // InvalidFormat.
                            if ( dictionary != null ) throw new JsonObjectException( string.Format( CultureInfo.InvariantCulture , ExpectedStringKey , indexStart ) );

                            //change the dictionary type
                            if ( dictionaryByte == null )
                                {
                                // The byte-keyed dictionary is created by the first integer key,
                                // which types this node as ObjectType.ByteDictionary instead of
                                // Dictionary.
                                dictionaryByte    = new Dictionary< byte, JsonObject >( );
                                _objectType = JsonObject.ObjectType.ByteDictionary;
                                _object           = dictionaryByte;
                                }

                            //find the start of the item's value
                            var itemKey = new JsonObject( ( byte ) 0 , null );
                            // The key is read by a full nested Parse on a separate node, but only
                            // an Integer result is accepted.
                            indexTemp   = indexStart;
                            indexStart  = itemKey.Parse( data , indexStart , indexEnd , stringType , allowSpaces );
                            if ( JsonObject.ObjectType.Integer == itemKey.JsonObjectType )
                                {
                                long key = itemKey.IntegerObject;
                                // Keys must lie in 0 to 255 to fit the byte dictionary: 200 is
                                // stored under (byte)200, while 256 or -1 throws InvalidByte,
                                // reported at the index returned after the key.
                                if ( key < byte.MinValue || key > byte.MaxValue ) throw new JsonObjectException( string.Format( CultureInfo.InvariantCulture , InvalidByte , indexStart ) );

                                //get item's value and add to dictionary
                                indexTemp = data.IndexOf( ':' , indexStart );
                                // The colon must lie within indexEnd for the value to be parsed
                                // and stored under (byte)key. The store, the FindItemEnd call and
                                // the InvalidFormatAfter error then work as in the string-key
                                // branch.
                                if ( -1 < indexTemp && false == ( indexTemp > indexEnd ) )
                                    {
                                    //get item's value and add to dictionary
                                    var item   = new JsonObject( );
                                    indexStart = indexTemp + 1;

                                    //parse the items and get ending index (including any subsequent parsing)
                                    indexStart = item.Parse( data , indexStart , indexEnd , stringType , allowSpaces );
                                    //set the item
                                    dictionaryByte[( byte ) key] = item;

                                    //find current item's end
                                    if ( -1 < indexStart )
                                        {
                                        FindItemEnd( data , ref indexStart , '}' , ref isDone , allowSpaces );

                                        //see if this is the last item in the dictionary
                                        if ( isDone ) indexEndSuccessful = indexStart;
                                        }
                                    else
                                        {
                                        throw new JsonObjectException( string.Format( CultureInfo.InvariantCulture , InvalidFormatAfter , indexTemp + 1 ) );
                                        }
                                    }
                                }
                            else
                                {
                                // A key whose first character classes as Integer but which parses
                                // to another kind, such as 1.5 becoming Float, throws here.
                                throw new JsonObjectException( string.Format( CultureInfo.InvariantCulture , InvalidFormat , indexStart ) );
                                }
                            }
                        else if ( FindType.CurlyBracketEnd == typeFound )
                            {
                            // A '}' in key position closes an empty object. For "{}" at index 0,
                            // the first pass sets isDictionary and moves to 1, and this pass finds
                            // '}' and records 2, just past it. A fresh string dictionary is
                            // installed, so "{}" becomes ObjectType.Dictionary even though no key
                            // chose the kind.
                            dictionary = new Dictionary< string, JsonObject >( );
                            _objectType        = JsonObject.ObjectType.Dictionary;
                            _object            = dictionary;
                            indexEndSuccessful = indexStart + 1;
                            isDone             = true;
                            }
                        else
                            {
                            // Any other token where a key is expected, such as '[' or ']', throws
                            // InvalidFormat at that character.
                            throw new JsonObjectException( string.Format( CultureInfo.InvariantCulture , InvalidFormat , indexStart ) );
                            }
                        }
                    else
                        {
                        // Array element: each element is parsed into its own node by a nested
                        // Parse starting at the current index, and indexTemp keeps that start for
                        // the error message.
                        var jsonObject = new JsonObject( ( byte ) 0 , null );

                        indexTemp  = indexStart;
                        indexStart = jsonObject.Parse( data , indexStart , indexEnd , stringType , allowSpaces );
                        // An element whose type is still the zero value is not added. This covers
                        // "[]": the nested Parse meets ']' first and returns that index without
                        // assigning a type, and the ']' is then left for FindItemEnd, so the list
                        // stays empty.
                        if ( ( byte ) 0 != ( byte ) jsonObject.JsonObjectType ) list.Add( jsonObject );

                        if ( -1 < indexStart )
                            {
                            // FindItemEnd gets ']' as the closing character. When it reports
                            // isDone the updated index becomes this array's end; otherwise the
                            // next pass parses the next element from that index.
                            FindItemEnd( data , ref indexStart , ']' , ref isDone , allowSpaces );

                            //see if this is the last item in the array
                            if ( isDone ) indexEndSuccessful = indexStart;
                            }
                        else
                            {
                            // A failed element is reported at indexTemp, the index where that
                            // element began.
                            throw new JsonObjectException( string.Format( CultureInfo.InvariantCulture , InvalidFormatAfter , indexTemp ) );
                            }
                        }
                    }
                else
                    {
                    // Everything below runs once per node. Scalars, and a closing bracket met
                    // first, set isDone and end the loop. '{' and '[' only record the container
                    // and advance one character, so the loop goes on into the member branch above.
                    isFirst = false;

                    switch ( typeFound )
                        {
                        case FindType.Integer:
                            //integer
                            var numberMatch = RegexIntegerFloatItem.Match(data, indexStart );

                            // The regex is matched from indexStart and group 1 supplies the number
                            // text; the end index is computed as if that text starts exactly at
                            // indexStart. No match throws InvalidFormat.
                            if ( numberMatch.Success )
                                {
                                //extract as string
                                string item = numberMatch.Groups[1].ToString( );

                                //if the string doesn't have a period or an "e"
                                if ( false == RegexFloatItem.Match( item ).Success )
                                    {
                                    // Text that RegexFloatItem does not match is an integer, tried
                                    // as long first and then as ulong. 9223372036854775807 is
                                    // stored as long, 18446744073709551615 exceeds long but fits
                                    // ulong and is stored as ulong, and -9223372036854775809 fits
                                    // neither and throws InvalidInteger. Readers of an Integer
                                    // node must therefore expect either boxed type in _object.
                                    _objectType = JsonObject.ObjectType.Integer;

                                    //try to convert the data into the 64-bit signed integer data, otherwise into the 64-bit unsigned integer data
                                    if ( long.TryParse( item , NumberStyles.Integer , CultureInfo.InvariantCulture , out long longTemp ) )
                                        _object = longTemp;
                                    else if ( ulong.TryParse( item , NumberStyles.Integer , CultureInfo.InvariantCulture , out ulong ulongTemp ) )
                                        _object = ulongTemp;
                                    else
                                        throw new JsonObjectException( string.Format( CultureInfo.InvariantCulture , InvalidInteger , indexStart ) );
                                    }
                                else
                                    {
                                    // All other number text is parsed as a double with the
                                    // invariant culture, so '.' is the decimal separator whatever
                                    // the current culture is.
                                    _objectType = JsonObject.ObjectType.Float;
                                    //try to convert the data into the 64-bit float data
                                    _object = double.Parse( item , CultureInfo.InvariantCulture );
                                    }

                                // The end is the start plus the matched text's length: "-12.5" at
                                // index 10 ends at 15.
                                indexEndSuccessful = indexStart + item.Length;
                                isDone             = true;
                                }
                            else
                                {
                                throw new JsonObjectException( string.Format( CultureInfo.InvariantCulture , InvalidFormat , indexStart ) );
                                }

                            break;

                        case FindType.DoubleQuote:
                            //string

                            //get ending index
                            indexTemp = FindDoubleQuoteEnd( data , ++indexStart , indexEnd );

                            // The content lies between the opening quote and the index
                            // FindDoubleQuoteEnd returns. For the four characters "ab" with their
                            // quotes at index 0, the content is indexes 1 to 2 with length 2, and
                            // the node ends at 4, past the closing quote. ConvertStringFromJson
                            // receives that span and stringType; a negative result throws
                            // InvalidFormat.
                            if ( -1 < indexTemp )
                                {
                                indexEndSuccessful = indexTemp + 1;
                                _objectType    = JsonObject.ObjectType.String;

                                //trim off double quotes before setting
                                _object = ConvertStringFromJson( data , indexStart , indexTemp - indexStart , stringType );

                                isDone = true;
                                }
                            else
                                {
                                throw new JsonObjectException( string.Format( CultureInfo.InvariantCulture , InvalidFormat , indexStart ) );
                                }

                            break;

                        // '{' only marks this node as a dictionary and advances. The container is
                        // created by the first key, or by '}' for an empty object, so the first
                        // key decides between string and byte keys.
                        case FindType.CurlyBracketStart:
                            //dictionary
                            isDictionary = true;

                            ++indexStart;
                            break;

                        // '[' creates the list at once, so an array is typed Array even when it
                        // ends up empty.
                        case FindType.SquareBracketStart:
                            //list
                            list        = new List< JsonObject >( );
                            _objectType = JsonObject.ObjectType.Array;
                            _object     = list;

                            ++indexStart;
                            break;

                        // A closing bracket met as the first character records its own index
                        // rather than the index past it, and leaves the type untouched, so the
                        // caller's FindItemEnd starts right at that bracket.
                        case FindType.CurlyBracketEnd:
                        case FindType.SquareBracketEnd:
                            //end of object of dictionary | list
                            indexEndSuccessful = indexStart;
                            isDone             = true;
                            break;

                        // Each literal's end is its start plus the length of the matching
                        // constant, TrueString or FalseString, and the stored value is the boxed
                        // bool.
                        case FindType.True:
                            //true
                            indexEndSuccessful = indexStart + TrueString.Length;
                            _objectType    = JsonObject.ObjectType.Boolean;
                            _object        = true;

                            isDone = true;
                            break;

                        case FindType.False:
                            //false
                            indexEndSuccessful = indexStart + FalseString.Length;
                            _objectType    = JsonObject.ObjectType.Boolean;
                            _object        = false;

                            isDone = true;
                            break;

                        // Every classification without its own case, Null included, lands here and
                        // makes the node ObjectType.Null with a null value, advancing by
                        // NullString.Length.
                        default: //FindType.Null:
                            //null
                            indexEndSuccessful = indexStart + NullString.Length;
                            _objectType    = JsonObject.ObjectType.Null;
                            _object        = null;

                            isDone = true;
                            break;
                        }
                    }
                }

            // Scalars return the index just past them and a bare closing bracket returns its own
            // index. Containers return the index their last FindItemEnd left, or the index just
            // past '}' for an empty object. -1 means nothing completed.
            return ( indexEndSuccessful );
            }
        #endregion

        #region |  B i n a r y    O b j e c t |

        /// <summary>
        /// Updates the binary object type, based on the object's type and size.
        /// </summary>
        private void UpdateBinaryObjectType( )
            {
            // Runs only while the code is still Null; once any other code has been chosen, later
            // calls keep it even if the value's size has changed.
            if ( ( byte ) BinaryObjectType.Null != ( byte ) _binaryObjectType ) return;

            //set in order of size to reduce memory
            switch ( _objectType )
                {
                // Arrays use a one-byte count up to 255 elements and a four-byte count beyond
                // that, so 255 elements give Array1 and 256 give Array4; a null list counts as 0.
                case JsonObject.ObjectType.Array:
                    var listObject = (IList<JsonObject>)_object;
                    var elementCount = listObject != null ? listObject.Count : 0;
                    if ( byte.MaxValue >= elementCount )
                        _binaryObjectType = BinaryObjectType.Array1;
                    else
                        _binaryObjectType = BinaryObjectType.Array4;
                    break;

                case JsonObject.ObjectType.Boolean:
                    _binaryObjectType = BinaryObjectType.Boolean;
                    break;

                // Byte arrays have three tiers by length: up to 255 gives ByteArray1, up to 65535
                // gives ByteArray2, and anything longer gives ByteArray4. For example, 300 bytes
                // give ByteArray2. A null array counts as 0.
                case JsonObject.ObjectType.Binary:
                    var binaryObject =(byte [])_object;
                    var binaryObjectCount = binaryObject != null ? binaryObject.Length : 0;
                    if ( byte.MaxValue >= binaryObjectCount )
                        _binaryObjectType = BinaryObjectType.ByteArray1;
                    else if ( ushort.MaxValue >= binaryObjectCount )
                        _binaryObjectType = BinaryObjectType.ByteArray2;
                    else
                        _binaryObjectType = BinaryObjectType.ByteArray4;
                    break;

                // Only string-keyed dictionaries are sized here, with the same 255 cutoff as
                // arrays. ObjectType.ByteDictionary has no case and falls to the default.
                case JsonObject.ObjectType.Dictionary:
                    var dictionaryObject = (IDictionary<string, JsonObject>)_object;
                    var dictionaryObjectCount = dictionaryObject != null ? dictionaryObject.Count : 0;
                    if ( byte.MaxValue >= dictionaryObjectCount )
                        _binaryObjectType = BinaryObjectType.Dictionary1;
                    else
                        _binaryObjectType = BinaryObjectType.Dictionary4;
                    break;

                // A boxed float picks the four-byte code; any other float payload, including every
                // double that Parse produces, picks Float8.
                case JsonObject.ObjectType.Float:
                    if ( _object is float ) _binaryObjectType = BinaryObjectType.Float4;
                    else                    _binaryObjectType = BinaryObjectType.Float8;
                    break;

                // A long takes the smallest signed tier and an unsigned payload takes the smallest
                // unsigned tier, so the same number can land in different tiers: 200 as a long is
                // outside sbyte and gives Integer2, while 200 as a ulong fits a byte and gives
                // Integer1.
                case JsonObject.ObjectType.Integer:
                    if ( _object is long )
                        {
                        //long?  (signed )
                        long integerTemp = (long)_object;
                        // Signed tiers: -128 to 127 gives Integer1, -32768 to 32767 gives
                        // Integer2, and the int range gives Integer4. For example, -129 gives
                        // Integer2 and 40000 gives Integer4.
                        if ( sbyte.MinValue <= integerTemp && sbyte.MaxValue >= integerTemp )
                            _binaryObjectType = BinaryObjectType.Integer1;
                        else if ( short.MinValue <= integerTemp && short.MaxValue >= integerTemp )
                            _binaryObjectType = BinaryObjectType.Integer2;
                        else if ( int.MinValue <= integerTemp && int.MaxValue >= integerTemp )
                            _binaryObjectType = BinaryObjectType.Integer4;
                        else
                            _binaryObjectType = BinaryObjectType.Integer8;
                        }
                    else
                        {
                        // Any Integer payload that is not a long is unboxed as ulong, matching the
                        // two types Parse stores.
                        var integerTemp = (ulong)_object;
                        //ulong?  (unsigned)
                        if ( byte.MaxValue >= integerTemp )
                            _binaryObjectType = BinaryObjectType.Integer1;
                        else if ( ushort.MaxValue >= integerTemp )
                            _binaryObjectType = BinaryObjectType.Integer2;
                        else if ( uint.MaxValue >= integerTemp )
                            _binaryObjectType = BinaryObjectType.Integer4;
                        else
                            _binaryObjectType = BinaryObjectType.Integer8;
                        }

                    break;

                // Strings are tiered by Length in UTF-16 characters, not by encoded bytes. Up to
                // 255 gives String1, up to 32767 (short.MaxValue) gives String2, and beyond that
                // gives String4, so 40000 characters give String4. A null string counts as 0.
                case JsonObject.ObjectType.String:
                    var stringObject = (string)_object;
                    var stringObjectCount = stringObject?.Length ?? 0;
                    if ( byte.MaxValue >= stringObjectCount )
                        _binaryObjectType = BinaryObjectType.String1;
                    else if ( short.MaxValue >= stringObjectCount )
                        _binaryObjectType = BinaryObjectType.String2;
                    else
                        _binaryObjectType = BinaryObjectType.String4;
                    break;

                //unknown
                case JsonObject.ObjectType.Unknown:
                // Unknown and any type without a case, ByteDictionary among them, set the code to
                // Null, so a later call evaluates the node again.
                default:
                    _binaryObjectType = BinaryObjectType.Null;
                    break;
                }
            }
        #endregion

        #region |  M i n i m i z e |
        /// <summary>
        /// Sets the null and unknown object type, which clears the type data and changes it to a null (or unformatted) object.
        /// </summary>
        private void SetNullObjectType( )
            {
            // Only the value and its JSON type are cleared. _binaryObjectType keeps whatever code
            // it held, and since UpdateBinaryObjectType acts only on Null, a code chosen earlier
            // survives this reset.
            _object     = null;
            _objectType = JsonObject.ObjectType.Null;
            }
        #endregion //|  M i n i m i z e |

        #region |  O l d    P a r s i n g |
        /// <summary>
        /// Old Parse
        /// </summary>
        /// <param name="data"></param>
        /// <param name="indexStart"></param>
        /// <param name="indexEnd"></param>
        /// <returns></returns>
        /// <exception cref="JsonObjectException"></exception>
        private int ParseOld( string data , int indexStart , int indexEnd )
            {
            // Same contract as Parse: an empty or inverted range gives -1; otherwise the result is
            // the index just past the value read, or -1 when nothing completed.
            if ( indexStart > indexEnd ) return ( -1 );

            int indexEndSuccessful = -1;
            int indexTemp          = 0;
            // There is no isFirst flag, allowSpaces or byte-keyed dictionary here. Whether a token
            // starts this node or one of its members is read from the node's own type, and all
            // strings use StringType.Any.
            FindType        typeFound      = FindType.Integer;
            Match           reMatch        = null;

            Dictionary< string, JsonObject > dictionary = null;
            List< JsonObject >               list       = null;

            bool isDone  = false;

            while ( !isDone && indexStart <= indexEnd )
                {
                // UpdateIndexesOld returns the index of the next token and reports its kind
                // through typeFound; -1 ends the loop with a -1 result.
                indexStart = UpdateIndexesOld( data , indexStart , indexEnd , ref typeFound );
                if ( -1 == indexStart ) break;

                // The node's own state picks the branch: while its type is still null or unknown
                // the token is its first, and once '{' or '[' has typed it, later tokens are
                // members. Each nested call therefore needs a fresh node that reports
                // IsNullOrUnknown, or its first token would be taken as a member.
                if ( false == IsNullOrUnknown )
                    {
                    //parsing a dictionary means item pairs of strings and json objects, otherwise just entire json objects
                    if ( IsDictionary )
                        {
                        //find what type the key is
                        if ( FindType.DoubleQuote == typeFound )
                            {
                            //get ending index of the key
                            indexTemp = FindDoubleQuoteEnd( data , ++indexStart , indexEnd );
                            // Keys follow the same steps as in Parse: a key runs up to its closing
                            // quote, may be empty, and must be followed by a colon within
                            // indexEnd.
                            if ( -1 < indexTemp && false == ( indexTemp < indexStart ) )
                                {
                                //get item's key
                                string itemKey = ConvertStringFromJson( data , indexStart , indexTemp - indexStart , StringType.Any );

                                //find the start of the item's value
                                indexStart = indexTemp + 1;
                                indexTemp  = data.IndexOf( ':' , indexStart );
                                if ( -1 < indexTemp && false == ( indexTemp > indexEnd ) )
                                    {
                                    //get item's value and add to dictionary
                                    var item   = new JsonObject();
                                    // The value is parsed first, then FindItemEndOld returns the
                                    // updated index and sets isDone by reference, and only then is
                                    // the item stored; a repeated key overwrites the earlier one.
                                    indexStart = indexTemp + 1;

                                    //parse the items and get ending index (including any subsequent parsing)
                                    indexStart = item.ParseOld( data , indexStart , indexEnd );

                                    //find current item's end
                                    indexStart = FindItemEndOld( data , indexStart , indexEnd , '}' , ref isDone );

                                    //set the item
                                    dictionary[itemKey] = item;

                                    //see if this is the last item in the dictionary
                                    if ( isDone ) indexEndSuccessful = indexStart;
                                    }
                                else
                                    {
                                    throw new JsonObjectException( string.Format( CultureInfo.InvariantCulture , InvalidFormat , indexStart ) );
                                    }
                                }
                            else
                                {
                                throw new JsonObjectException( string.Format( CultureInfo.InvariantCulture , InvalidFormat , indexStart ) );
                                }
                            }
                        else if ( FindType.CurlyBracketEnd == typeFound )
                            {
                            // '}' in key position closes the dictionary created at '{' and returns
                            // the index just past it; for "{}" at index 0 that is 2.
                            indexEndSuccessful = indexStart + 1;
                            isDone         = true;
                            }
                        else
                            {
                            // Any other token where a key is expected throws InvalidFormat.
                            throw new JsonObjectException( string.Format( CultureInfo.InvariantCulture , InvalidFormat , indexStart ) );
                            }
                        }
                    else
                        {
                        // Array elements are parsed into fresh nodes. FindItemEndOld runs before
                        // the element is added, and as in Parse, an element left with the zero
                        // type, such as the one a bare ']' yields, is skipped.
                        var jsonObject = new JsonObject( ( byte ) 0 , null );

                        indexStart = jsonObject.ParseOld( data , indexStart , indexEnd );
                        indexStart = FindItemEndOld( data , indexStart , indexEnd , ']' , ref isDone );
                        if ( ( byte ) 0 != ( byte ) jsonObject.JsonObjectType ) list.Add( jsonObject );

                        //see if this is the last item in the array
                        if ( isDone ) indexEndSuccessful = indexStart;
                        }
                    }
                else
                    {
                    // This first-token switch matches Parse except in how numbers are converted
                    // and in when the dictionary is created.
                    switch ( typeFound )
                        {
                        case FindType.DoubleQuote:
                            //string

                            //get ending index
                            indexTemp = FindDoubleQuoteEnd( data , ++indexStart , indexEnd );

                            if ( -1 < indexTemp )
                                {
                                indexEndSuccessful = indexTemp + 1;
                                _objectType    = JsonObject.ObjectType.String;

                                //trim off double quotes before setting
                                _object = ConvertStringFromJson( data , indexStart , indexTemp - indexStart , StringType.Any );

                                isDone = true;
                                }
                            else
                                {
                                throw new JsonObjectException( string.Format( CultureInfo.InvariantCulture , InvalidFormat , indexStart ) );
                                }

                            break;

                        case FindType.CurlyBracketStart:
                            //dictionary
                            dictionary = new Dictionary< string, JsonObject >();
                            // The dictionary exists from '{' on, so an empty object still comes
                            // back as a Dictionary and every key must be a quoted string.
                            _objectType        = JsonObject.ObjectType.Dictionary;
                            _object            = dictionary;

                            ++indexStart;
                            break;

                        case FindType.SquareBracketStart:
                            //list
                            list        = new List< JsonObject >();
                            _objectType = JsonObject.ObjectType.Array;
                            _object     = list;

                            ++indexStart;
                            break;

                        case FindType.CurlyBracketEnd:
                        case FindType.SquareBracketEnd:
                            //end of object of dictionary | list
                            indexEndSuccessful = indexStart;
                            isDone             = true;
                            break;

                        case FindType.Integer:
                            //integer
                            reMatch = RegexIntegerFloatItem.Match( data , indexStart );

                            // Group 1 of the match is the number text, and its length sets the end
                            // index, as in Parse.
                            if ( reMatch.Success )
                                {
                                //extract as string
                                string item = reMatch.Groups[1].ToString();

                                //if the string doesn't have a period or an "e"
                                if ( RegexIntegerItem.Match( item ).Success )
                                    {
                                    // Text that RegexIntegerItem accepts goes through long.Parse
                                    // with no ulong fallback, so 18446744073709551615 makes
                                    // long.Parse throw OverflowException rather than a
                                    // JsonObjectException. Any other matched text becomes a
                                    // double.
                                    _objectType = JsonObject.ObjectType.Integer;
                                    //try to convert the data into the 64-bit signed integer data
                                    _object = long.Parse( item , CultureInfo.InvariantCulture );
                                    }
                                else
                                    {
                                    _objectType = JsonObject.ObjectType.Float;
                                    //try to convert the data into the 64-bit float data
                                    _object = double.Parse( item , CultureInfo.InvariantCulture );
                                    }

                                indexEndSuccessful = indexStart + item.Length;
                                isDone             = true;
                                }
                            else
                                {
                                throw new JsonObjectException( string.Format( CultureInfo.InvariantCulture , InvalidFormat , indexStart ) );
                                }

                            break;

                        case FindType.True:
                            //true
                            indexEndSuccessful = indexStart + TrueString.Length;
                            _objectType    = JsonObject.ObjectType.Boolean;
                            _object        = true;

                            isDone = true;
                            break;

                        case FindType.False:
                            //false
                            indexEndSuccessful = indexStart + FalseString.Length;
                            _objectType    = JsonObject.ObjectType.Boolean;
                            _object        = false;

                            isDone = true;
                            break;

                        default: //FindType.Null:
                            //null
                            indexEndSuccessful = indexStart + NullString.Length;
                            _objectType    = JsonObject.ObjectType.Null;
                            _object        = null;

                            isDone = true;
                            break;
                        }
                    }
                }

            return ( indexEndSuccessful );
            }
        #endregion //|  P a r s i n g |

        #region |  O l d e r    P a r s i n g |
        /// <summary>
        /// Old Parse
        /// </summary>
        /// <param name="data"></param>
        /// <param name="indexStart"></param>
        /// <param name="indexEnd"></param>
        /// <returns></returns>
        /// <exception cref="JsonObjectException"></exception>
        private int ParseOlder( string data , int indexStart , int indexEnd )
            {
            // ParseOlder follows ParseOld step for step. It differs in the helpers it calls and in
            // reading keys, strings and numbers from Substring copies of the input.
            if ( indexStart > indexEnd ) return ( -1 );

            int indexEndSuccessful = -1;
            int indexTemp          = 0;
            // A three-slot scratch array handed to UpdateIndexesOlder on every pass; the same
            // array is reused for the whole call.
            var indexArray         = new int[ 3 ];
            FindType typeFound           = FindType.Integer;
            Match    reMatch             = null;

            Dictionary< string, JsonObject > dictionary = null;
            List< JsonObject >               list       = null;

            bool isDone  = false;
            // counter makes the flag passed to UpdateIndexesOlder true only on the first pass,
            // since 0 == counter++ compares before it increments.
            var counter = 0;

            while ( false == isDone && indexStart <= indexEnd )
                {
                indexStart = UpdateIndexesOlder( data , indexStart , indexEnd , indexArray , 0 == counter++ , ref typeFound );
                if ( -1 == indexStart ) break;

                // As in ParseOld, the node's own type, not a flag, separates its first token from
                // container members.
                if ( false == IsNullOrUnknown )
                    {
                    //parsing a dictionary means item pairs of strings and json objects, otherwise just entire json objects
                    if ( IsDictionary )
                        {
                        //find what type the key is
                        if ( FindType.DoubleQuote == typeFound )
                            {
                            //get ending index of the key
                            indexTemp = FindDoubleQuoteEndOld( data , ++indexStart , indexEnd );
                            // The key text is copied out with Substring and decoded by
                            // ConvertStringFromJsonOld, which takes no string type.
                            if ( -1 < indexTemp && false == ( indexTemp < indexStart ) )
                                {
                                //get item's key
                                string itemKey = ConvertStringFromJsonOld( data.Substring( indexStart , indexTemp - indexStart ) );

                                //find the start of the item's value
                                indexStart = indexTemp + 1;
                                indexTemp  = data.IndexOf( ':' , indexStart );
                                if ( -1 < indexTemp && false == ( indexTemp > indexEnd ) )
                                    {
                                    //get item's value and add to dictionary
                                    var item   = new JsonObject();
                                    // The nested ParseOlder result goes straight to
                                    // FindItemEndOlder, and the item is stored afterwards; a later
                                    // duplicate key replaces the earlier value.
                                    indexStart = indexTemp + 1;

                                    //parse the items and get ending index (including any subsequent parsing)
                                    indexStart = item.ParseOlder( data , indexStart , indexEnd );

                                    //find current item's end
                                    indexStart = FindItemEndOlder( data , indexStart , indexEnd ,  '}' , ref isDone );

                                    //set the item
                                    dictionary[itemKey] = item;

                                    //see if this is the last item in the dictionary
                                    if ( isDone ) indexEndSuccessful = indexStart;
                                    }
                                else
                                    {
                                    throw new JsonObjectException( string.Format( CultureInfo.InvariantCulture , InvalidFormat , indexStart ) );
                                    }
                                }
                            else
                                {
                                throw new JsonObjectException( string.Format( CultureInfo.InvariantCulture , InvalidFormat , indexStart ) );
                                }
                            }
                        else if ( FindType.CurlyBracketEnd == typeFound )
                            {
                            // '}' in key position ends the dictionary one past its index, which
                            // covers "{}".
                            indexEndSuccessful = indexStart + 1;
                            isDone         = true;
                            }
                        else
                            {
                            throw new JsonObjectException( string.Format( CultureInfo.InvariantCulture , InvalidFormat , indexStart ) );
                            }
                        }
                    else
                        {
                        // Elements are parsed and added as in ParseOld, and zero-type results such
                        // as a bare ']' are skipped.
                        var jsonObject = new JsonObject( ( byte ) 0 , null );

                        indexStart = jsonObject.ParseOlder( data , indexStart , indexEnd );
                        indexStart = FindItemEndOlder( data , indexStart , indexEnd , ']' , ref isDone );
                        if ( ( byte ) 0 != ( byte ) jsonObject.JsonObjectType ) list.Add( jsonObject );

                        //see if this is the last item in the array
                        if ( isDone ) indexEndSuccessful = indexStart;
                        }
                    }
                else
                    {
                    switch ( typeFound )
                        {
                        case FindType.DoubleQuote:
                            //string

                            //get ending index
                            indexTemp = FindDoubleQuoteEndOld( data , ++indexStart , indexEnd );

                            // A string's content is the Substring between the quotes, decoded by
                            // ConvertStringFromJsonOld; the end index lies just past the closing
                            // quote.
                            if ( -1 < indexTemp )
                                {
                                indexEndSuccessful = indexTemp + 1;
                                _objectType    = JsonObject.ObjectType.String;

                                //trim off double quotes before setting
                                _object = ConvertStringFromJsonOld( data.Substring( indexStart , indexTemp - indexStart ) );

                                isDone = true;
                                }
                            else
                                {
                                throw new JsonObjectException( string.Format( CultureInfo.InvariantCulture , InvalidFormat , indexStart ) );
                                }

                            break;

                        case FindType.CurlyBracketStart:
                            //dictionary
                            dictionary = new Dictionary< string, JsonObject >();
                            _objectType        = JsonObject.ObjectType.Dictionary;
                            _object            = dictionary;

                            ++indexStart;
                            break;

                        case FindType.SquareBracketStart:
                            //list
                            list        = new List< JsonObject >();
                            _objectType = JsonObject.ObjectType.Array;
                            _object     = list;

                            ++indexStart;
                            break;

                        case FindType.CurlyBracketEnd:
                        case FindType.SquareBracketEnd:
                            //end of object of dictionary | list
                            indexEndSuccessful = indexStart;
                            isDone             = true;
                            break;

                        case FindType.Integer:
                            //integer
                            reMatch = RegexIntegerFloatItemOld.Match( data.Substring( indexStart ) );

                            // The regex runs on data.Substring(indexStart), a copy of everything
                            // from the number onward, so a number near the start of a long
                            // document copies nearly all of it. The match is taken as starting at
                            // indexStart when the end index is computed.
                            if ( reMatch.Success )
                                {
                                //extract as string
                                string item = reMatch.Groups[1].ToString();

                                //if the string doesn't have a period or an "e"
                                if ( RegexIntegerItem.Match( item ).Success )
                                    {
                                    // Integer text is parsed with long.Parse, so values outside
                                    // the long range throw OverflowException, as in ParseOld.
                                    _objectType = JsonObject.ObjectType.Integer;
                                    //try to convert the data into the 64-bit signed integer data
                                    _object = long.Parse( item , CultureInfo.InvariantCulture );
                                    }
                                else
                                    {
                                    _objectType = JsonObject.ObjectType.Float;
                                    //try to convert the data into the 64-bit float data
                                    _object = double.Parse( item , CultureInfo.InvariantCulture );
                                    }

                                indexEndSuccessful = indexStart + item.Length;
                                isDone             = true;
                                }
                            else
                                {
                                throw new JsonObjectException( string.Format( CultureInfo.InvariantCulture , InvalidFormat , indexStart ) );
                                }

                            break;

                        case FindType.True:
                            //true
                            indexEndSuccessful = indexStart + TrueString.Length;
                            _objectType    = JsonObject.ObjectType.Boolean;
                            _object        = true;

                            isDone = true;
                            break;

                        case FindType.False:
                            //false
                            indexEndSuccessful = indexStart + FalseString.Length;
                            _objectType    = JsonObject.ObjectType.Boolean;
                            _object        = false;

                            isDone = true;
                            break;

                        default: //FindType.Null:
                            //null
                            indexEndSuccessful = indexStart + NullString.Length;
                            _objectType    = JsonObject.ObjectType.Null;
                            _object        = null;

                            isDone = true;
                            break;
                        }
                    }
                }

            return ( indexEndSuccessful );
            }
        #endregion |  O l d e r    P a r s i n g |

        #region |  M e s s a g e    P a c k    S u p p o r t |

        /// <summary>
        /// Gets or sets the extension type (only for extension read/writing).
        /// </summary>
        public byte ExtensionType
            {
            // Plain read and write of _extensionType; any byte from 0 to 255 is accepted without
            // checks.
            get { return _extensionType; }
            set { _extensionType = value; }
            }
       
        #region |  S e r i a l i z a t i o n |

        #region |  W r i t e    M e s s a g e    P a c k    S u p p o r t |

        /// <summary>
        /// Create the write message pack delegate array.
        /// </summary>
        private static void PrepareWriteMessagePackDelegates( )
            {
            // Slots are keyed by the byte value of each ObjectType, so WriteMessagePackViaDelegate
            // reaches the same writer that the switch in WriteMessagePack picks; Null and Unknown
            // both lead to WriteMessagePackNil.
            ArrayWriteMessagePackDelegates[( byte ) JsonObject.ObjectType.Array]      = WriteMessagePackArray;
            ArrayWriteMessagePackDelegates[( byte ) JsonObject.ObjectType.Binary]     = WriteMessagePackBinary;
            ArrayWriteMessagePackDelegates[( byte ) JsonObject.ObjectType.Boolean]    = WriteMessagePackBoolean;
            ArrayWriteMessagePackDelegates[( byte ) JsonObject.ObjectType.Dictionary] = WriteMessagePackDictionary;
            ArrayWriteMessagePackDelegates[( byte ) JsonObject.ObjectType.Float]      = WriteMessagePackFloat;
            ArrayWriteMessagePackDelegates[( byte ) JsonObject.ObjectType.Null]       = WriteMessagePackNil;
            ArrayWriteMessagePackDelegates[( byte ) JsonObject.ObjectType.Integer]    = WriteMessagePackInteger;
            ArrayWriteMessagePackDelegates[( byte ) JsonObject.ObjectType.String]     = WriteMessagePackString;
            ArrayWriteMessagePackDelegates[( byte ) JsonObject.ObjectType.Unknown]    = WriteMessagePackNil;
            ArrayWriteMessagePackDelegates[( byte ) JsonObject.ObjectType.ByteDictionary] = WriteMessagePackByteDictionary;
            }
        #endregion

        #region |  R e a d    M e s s a g e    P a c k    S u p p o r t |

        /// <summary>
        /// Create the read message pack delegate array.
        /// </summary>
        private static void PrepareReadMessagePackDelegates( )
            {
            // Fills a table indexed by the first byte of each MessagePack value, following the
            // format's lead-byte layout, so a reader can dispatch a value with one array lookup.
            int counter;

            //0x00 – 0x7f
            //  0xxxxxxx
            //    1 byte
            //  positive fixint stores 7-bit positive integer.
            for ( counter = 0; counter <= 0x7f; ++counter )
                {
                // Positive fixint: the byte is the value itself, so 0x05 reads as 5 and 0x7f as
                // 127.
                ArrayReadMessagePackDelegates[counter] = ReadMessagePackFixIntPositive;
                }

            //0x80 - 0x8f
            //  1000xxxx
            //    1 byte
            //  fixmap stores a map whose length is upto 15 elements.
            for ( counter = FindTypeArraySize; counter <= 0x8f; ++counter )
                {
                // Fixmap: the low four bits give the pair count, so 0x83 is a map of three
                // key/value pairs.
                ArrayReadMessagePackDelegates[counter] = ReadMessagePackFixMap;
                }

            //0x90 - 0x9f
            //  1001xxxx
            //    1 byte
            //  fixarray stores an array whose length is upto 15 elements
            for ( counter = 0x90; counter <= 0x9f; ++counter )
                {
                // Fixarray: the low four bits give the element count, so 0x92 is a two-element
                // array.
                ArrayReadMessagePackDelegates[counter] = ReadMessagePackFixArray;
                }

            //0xa0 - 0xbf
            //  101xxxxx
            //    1 byte
            //  fixstr stores a byte array whose length is upto 31 bytes
            for ( counter = 0xa0; counter <= 0xbf; ++counter )
                {
                // Fixstr: the low five bits give the byte length, so 0xa3 is followed by three
                // bytes of string data.
                ArrayReadMessagePackDelegates[counter] = ReadMessagePackFixStr;
                }

            // 0xc0 is nil in the format. 0xc1 is a byte the format never assigns, and here it also
            // reads as nil instead of failing.
            ArrayReadMessagePackDelegates[0xc0] = ReadMessagePackNil;
            ArrayReadMessagePackDelegates[0xc1] = ReadMessagePackNil;
            // 0xc2 and 0xc3 are false and true, with no payload.
            ArrayReadMessagePackDelegates[0xc2] = ReadMessagePackFalse;
            ArrayReadMessagePackDelegates[0xc3] = ReadMessagePackTrue;
            // bin 8, 16 and 32 carry a length field of that many bits before the raw bytes.
            ArrayReadMessagePackDelegates[0xc4] = ReadMessagePackBin8;
            ArrayReadMessagePackDelegates[0xc5] = ReadMessagePackBin16;
            ArrayReadMessagePackDelegates[0xc6] = ReadMessagePackBin32;
            // ext 8, 16 and 32 carry a length field of that many bits and a type byte before the
            // data.
            ArrayReadMessagePackDelegates[0xc7] = ReadMessagePackExt8;
            ArrayReadMessagePackDelegates[0xc8] = ReadMessagePackExt16;
            ArrayReadMessagePackDelegates[0xc9] = ReadMessagePackExt32;
            // float 32 and float 64 carry a big-endian single- or double-precision value.
            ArrayReadMessagePackDelegates[0xca] = ReadMessagePackFloat32;
            ArrayReadMessagePackDelegates[0xcb] = ReadMessagePackFloat64;
            // uint 8 through uint 64 carry big-endian unsigned integers of one to eight bytes;
            // 0xd0 to 0xd3 are the signed counterparts of the same sizes.
            ArrayReadMessagePackDelegates[0xcc] = ReadMessagePackUInt8;
            ArrayReadMessagePackDelegates[0xcd] = ReadMessagePackUInt16;
            ArrayReadMessagePackDelegates[0xce] = ReadMessagePackUInt32;
            ArrayReadMessagePackDelegates[0xcf] = ReadMessagePackUInt64;
            ArrayReadMessagePackDelegates[0xd0] = ReadMessagePackInt8;
            ArrayReadMessagePackDelegates[0xd1] = ReadMessagePackInt16;
            ArrayReadMessagePackDelegates[0xd2] = ReadMessagePackInt32;
            ArrayReadMessagePackDelegates[0xd3] = ReadMessagePackInt64;
            // fixext 1, 2, 4, 8 and 16 carry a type byte and exactly that many data bytes.
            ArrayReadMessagePackDelegates[0xd4] = ReadMessagePackFixExt1;
            ArrayReadMessagePackDelegates[0xd5] = ReadMessagePackFixExt2;
            ArrayReadMessagePackDelegates[0xd6] = ReadMessagePackFixExt4;
            ArrayReadMessagePackDelegates[0xd7] = ReadMessagePackFixExt8;
            ArrayReadMessagePackDelegates[0xd8] = ReadMessagePackFixExt16;
            // str 8, 16 and 32, array 16 and 32, and map 16 and 32 give their length in a
            // big-endian field of that many bits before the contents.
            ArrayReadMessagePackDelegates[0xd9] = ReadMessagePackStr8;
            ArrayReadMessagePackDelegates[0xda] = ReadMessagePackStr16;
            ArrayReadMessagePackDelegates[0xdb] = ReadMessagePackStr32;
            ArrayReadMessagePackDelegates[0xdc] = ReadMessagePackArray16;
            ArrayReadMessagePackDelegates[0xdd] = ReadMessagePackArray32;
            ArrayReadMessagePackDelegates[0xde] = ReadMessagePackMap16;
            ArrayReadMessagePackDelegates[0xdf] = ReadMessagePackMap32;

            //0xe0 - 0xff
            //  111xxxxx
            //    1 Byte
            //  negative fixint stores 5-bit negative integer
            for ( counter = 0xe0; counter <= 0xff; ++counter )
                {
                // Negative fixint: the byte read as signed is the value, so 0xff is -1 and 0xe0 is
                // -32.
                ArrayReadMessagePackDelegates[counter] = ReadMessagePackFixIntNegative;
                }
            }
        #endregion //|  R e a d    M e s s a g e    P a c k    S u p p o r t |

        #region |  M s g    P a c k    S e r i a l i z a t i o n |

        /// <summary>
        /// writes a message pack object to a BinaryWriter
        /// </summary>
        /// <param name="w">the stream</param>
        public void WriteMessagePack(BinaryWriter w)
            {
            // Picks the writer with a switch instead of the delegate table, so it works whether or
            // not PrepareWriteMessagePackDelegates has run. Null, Unknown and any value without a
            // case write the single nil byte 0xc0.
            switch ( _objectType )
                {
                case JsonObject.ObjectType.Array:
                    WriteMessagePackArray( w , this );
                    break;
                case JsonObject.ObjectType.Binary:
                    WriteMessagePackBinary( w , this );
                    break;
                case JsonObject.ObjectType.Boolean:
                    WriteMessagePackBoolean( w , this );
                    break;
                case JsonObject.ObjectType.Dictionary:
                    WriteMessagePackDictionary( w , this );
                    break;
                case JsonObject.ObjectType.Float:
                    WriteMessagePackFloat( w , this );
                    break;
                case JsonObject.ObjectType.Integer:
                    WriteMessagePackInteger( w , this );
                    break;
                case JsonObject.ObjectType.String:
                    WriteMessagePackString( w , this );
                    break;
                case JsonObject.ObjectType.ByteDictionary:
                    WriteMessagePackByteDictionary( w , this );
                    break;
                default:
                    WriteMessagePackNil( w );
                    break;
                }
            }

        /// <summary>
        /// Writes the message pack via the delegate array.
        /// </summary>
        /// <param name="w"></param>
        public void WriteMessagePackViaDelegate(BinaryWriter w)
        {
            // Indexes the table by the byte value of _objectType with no bounds or null check, so
            // PrepareWriteMessagePackDelegates must have filled the slot for this node's type
            // first.
            ArrayWriteMessagePackDelegates[( byte ) _objectType](w, this);
        }



        /// <summary>
        /// object representing nil
        /// </summary>
        /// <param name="w"></param>
        public static void WriteMessagePackNil( BinaryWriter w )
            {
            // 0xc0 is the MessagePack nil marker: one byte with no payload.
            w.Write( ( byte ) 0xc0 );
            }

        /// <summary>
        /// write out false boolean
        /// </summary>
        /// <param name="w">stream</param>
        public static void WriteMessagePackFalse( BinaryWriter w )
            {
            // 0xc2 is the one-byte MessagePack encoding of false.
            w.Write( ( byte ) 0xc2 );
            }

        /// <summary>
        /// write out true boolean
        /// </summary>
        /// <param name="w">stream</param>
        public static void WriteMessagePackTrue( BinaryWriter w )
            {
            // 0xc3 is the one-byte MessagePack encoding of true.
            w.Write( ( byte ) 0xc3 );
            }

        /// <summary>
        /// Writes the byte array to the stream by the appropriate type.
        /// </summary>
        /// <param name="w">The Binary Writer.</param>
        public void WriteMessagePackBin8( BinaryWriter w )
            {
            // A bin 8 length field is one byte, so the length passed on is capped at 255: a
            // 300-byte buffer passes 255, and a null buffer passes 0 along with the null buffer to
            // the three-argument overload.
            byte [] buffer = BinaryObject;
            byte    length = ( null != buffer ) ? ( byte ) Math.Min( byte.MaxValue , buffer.Length ) : ( byte ) 0;
            WriteMessagePackBin8( w , buffer , length );
            }
        #endregion //|  M s g    P a c k    S e r i a l i z a t i o n |
        #endregion //|  S e r i a l i z a t i o n |
        #endregion //|  M e s s a g e    P a c k    S u p p o r t |
        }
    }
