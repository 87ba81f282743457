/*
 * Reads typed values out of a dictionary of JsonObject entries keyed by Key, and hands back a
 * caller's default when an entry is missing. An instance is built from a key dictionary, from a
 * JsonObject, or from bytes parsed by JsonObject.Read. InitializeFromJson then either adopts the
 * object's own dictionary or wraps the whole object under one fixed key. Scalar getters all go
 * through GetInternal or GetInternalNullable, each with a static JsonValueGetter that pulls the
 * right field from the entry. Collection getters first call PrepareDictionary, PrepareList or
 * PrepareArray, which either settle the result outright or return an empty container for the
 * caller to fill, and nested values go through DeserializeObject for classes or DeserializeStruct
 * for value types.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using MivoRia.Common.Core.Web;
using System.IO;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO
{
    /// <summary>
    /// Every lookup reads _dictionary, so Key has to match the key type of whatever dictionary
    /// backs the instance: string for a JSON dictionary, and string or byte when the object is
    /// wrapped.
    /// </summary>
    public class JsonDeserializerGeneric<Key>
    {
        /// <summary>
        /// Turns a JSON property name, which is a string in every dictionary read here, into a
        /// typed key; only PopulateDictionaryFromDictionary uses it.
        /// </summary>
        private delegate T JsonKeyGetter<T>( string jsonKey );
        /// <summary>
        /// Extracts one typed value from a JsonObject; the static instances below are shared by the
        /// scalar getters, and lambdas of this type convert keys and values in the list-based
        /// dictionary readers.
        /// </summary>
        private delegate T JsonValueGetter<T>( JsonObject jsonObject );

        /// <summary>
        /// Key under which InitializeFromJson stores the whole JsonObject when wrapping is
        /// requested and Key accepts a string; callers read it back through GetObject or
        /// GetJsonObject with this key.
        /// </summary>
        public const string WrappedDictionary = "object";
        /// <summary>
        /// Wrapping key used when Key does not accept a string; the boxed byte is unboxed to Key,
        /// so this path only succeeds when Key is byte.
        /// </summary>
        public const byte WrappedByteDictionary = 0;

        /// <summary>
        /// Backing lookup for every getter; only the Dictionary setter and InitializeFromJson
        /// assign it.
        /// </summary>
        private IDictionary<Key, JsonObject> _dictionary;

        public IDictionary<Key, JsonObject> Dictionary
        {
            get { return _dictionary; }
            // A null assignment becomes an empty dictionary, so getters see every key as missing
            // and return their defaults instead of dereferencing null.
            set { _dictionary = value ?? new Dictionary<Key, JsonObject>(); }
        }

        /// <summary>
        /// Uses the given dictionary directly as the lookup; null leaves an empty one because it
        /// goes through the Dictionary setter.
        /// </summary>
        public JsonDeserializerGeneric( IDictionary<Key, JsonObject> dictionary )
        {
            Dictionary = dictionary;
        }

        /// <summary>
        /// Parses binary-encoded JSON with JsonObject.Read, then applies the same
        /// dictionary-or-wrap rules as the JsonObject constructor.
        /// </summary>
        public JsonDeserializerGeneric( byte[] bytes, bool wrapInDictionary = false )
        {
            JsonObject jsonObject;
            
            // The stream and reader exist only for the parse; afterwards every getter works from
            // the in-memory JsonObject.
            using ( var stream = new MemoryStream( bytes ) )
            {
                jsonObject = new JsonObject();

                BinaryReader reader = new BinaryReader( stream );

                jsonObject.Read( reader );
            }

            // Runs after the stream is closed, because InitializeFromJson only needs the parsed
            // object.
            InitializeFromJson( jsonObject, wrapInDictionary );
        }

        /// <summary>
        /// Throws JsonDeserializerException when wrapping is off and json is neither a dictionary
        /// nor a byte dictionary.
        /// </summary>
        public JsonDeserializerGeneric( JsonObject json, bool wrapInDictionary = false )
        {
            InitializeFromJson( json, wrapInDictionary );
        }

        // Bool
        private static JsonValueGetter<bool> BoolJsonValueGetter = (j) => j.BooleanObject;

        /// <summary>
        /// Returns defaultValue both when the key is absent and when the stored value is JSON null;
        /// otherwise the entry's BooleanObject.
        /// </summary>
        public bool GetBool( Key key, bool defaultValue = false )
        {
            return GetInternal( key, BoolJsonValueGetter, defaultValue );
        }

        /// <summary>
        /// Unlike GetBool, a stored JSON null gives null; defaultValue is used only when the key is
        /// missing.
        /// </summary>
        public bool? GetBoolNullable( Key key, bool? defaultValue = null )
        {
            return GetInternalNullable( key, BoolJsonValueGetter, defaultValue );
        }

        // byte
        private static JsonValueGetter<long> IntJsonValueGetter = (j) => j.IntegerObject;

        /// <summary>
        /// Integers are read as long through IntegerObject and then passed with the byte bounds to
        /// MathUtility.ValidateByte; sbyte, short, ushort, int and uint follow the same
        /// read-then-validate pattern.
        /// </summary>
        public byte GetByte( Key key, byte defaultValue = 0 )
        {
            long value = GetInternal( key, IntJsonValueGetter, (long)defaultValue );

            return MathUtility.ValidateByte( value, byte.MaxValue, byte.MinValue );
        }

        /// <summary>
        /// Missing key gives defaultValue, JSON null gives null, and a present value is read as
        /// long and cast to byte.
        /// </summary>
        public byte? GetByteNullable( Key key, byte? defaultValue = null )
        {
            long? value = GetInternalNullable( key, IntJsonValueGetter, (long?)defaultValue );

            return (byte?)value;
        }

        // sbyte
        public sbyte GetSByte( Key key, sbyte defaultValue = 0 )
        {
            // The sbyte default is widened to long so the shared long getter can be used; a
            // default of -5 stays -5 after widening.
            long value = GetInternal( key, IntJsonValueGetter, (long)defaultValue );

            return MathUtility.ValidateSByte( value, sbyte.MaxValue, sbyte.MinValue );
        }

        public sbyte? GetSByteNullable( Key key, sbyte? defaultValue = null )
        {
            long? value = GetInternalNullable( key, IntJsonValueGetter, (long?)defaultValue );

            return (sbyte?)value;
        }

        // short
        public short GetShort( Key key, short defaultValue = 0 )
        {
            long value = GetInternal( key, IntJsonValueGetter, (long)defaultValue );

            return MathUtility.ValidateShort( value, short.MaxValue, short.MinValue );
        }

        public short? GetShortNullable( Key key, short? defaultValue = null )
        {
            long? value = GetInternalNullable( key, IntJsonValueGetter, (long?)defaultValue );

            return (short?)value;
        }

        // ushort
        public ushort GetUShort( Key key, ushort defaultValue = 0 )
        {
            long value = GetInternal( key, IntJsonValueGetter, (long)defaultValue );

            return MathUtility.ValidateUShort( value, ushort.MaxValue, ushort.MinValue );
        }

        public ushort? GetUShortNullable( Key key, ushort? defaultValue = null )
        {
            long? value = GetInternalNullable( key, IntJsonValueGetter, (long?)defaultValue );

            return (ushort?)value;
        }

        // int
        public int GetInt( Key key, int defaultValue = 0 )
        {
            // The int bounds are handed to ValidateInt together with the long value read from the
            // entry.
            long value = GetInternal( key, IntJsonValueGetter, (long)defaultValue );

            return MathUtility.ValidateInt( value, int.MaxValue, int.MinValue );
        }

        public int? GetIntNullable( Key key, int? defaultValue = null )
        {
            long? value = GetInternalNullable( key, IntJsonValueGetter, (long?)defaultValue );

            return (int?)value;
        }

        // uint
        public uint GetUInt( Key key, uint defaultValue = 0 )
        {
            // A uint value such as 3000000000 exceeds int.MaxValue but still fits in the long from
            // IntegerObject before ValidateUInt sees it.
            long value = GetInternal( key, IntJsonValueGetter, (long)defaultValue );

            return MathUtility.ValidateUInt( value, uint.MaxValue, uint.MinValue );
        }

        public uint? GetUIntNullable( Key key, uint? defaultValue = null )
        {
            long? value = GetInternalNullable( key, IntJsonValueGetter, (long?)defaultValue );

            return (uint?)value;
        }

        // long
        public long GetLong( Key key, long defaultValue = 0 )
        {
            // No narrowing step: the long from IntegerObject is returned as it is.
            return GetInternal( key, IntJsonValueGetter, defaultValue );
        }

        public long? GetLongNullable( Key key, long? defaultValue = null )
        {
            return GetInternalNullable( key, IntJsonValueGetter, defaultValue );
        }

        // ulong
        private static JsonValueGetter<ulong> UIntJsonValueGetter = (j) => j.UnsignedIntegerObject;

        /// <summary>
        /// Reads UnsignedIntegerObject instead of IntegerObject, so ulong values go through their
        /// own accessor rather than the long one.
        /// </summary>
        public ulong GetULong( Key key, ulong defaultValue = 0 )
        {
            return GetInternal( key, UIntJsonValueGetter, defaultValue );
        }

        public ulong? GetULongNullable( Key key, ulong? defaultValue = null )
        {
            return GetInternalNullable( key, UIntJsonValueGetter, defaultValue );
        }

        // DateTime
        private static JsonValueGetter<DateTime> DateTimeJsonValueGetter = (j) => j.DateTimeObject;

        /// <summary>
        /// default(DateTime) is DateTime.MinValue, which is what a missing or JSON-null entry
        /// yields unless the caller passes another default.
        /// </summary>
        public DateTime GetDateTime( Key key, DateTime defaultValue = default(DateTime) )
        {
            return GetInternal( key, DateTimeJsonValueGetter, defaultValue );
        }

        public DateTime? GetDateTimeNullable( Key key, DateTime? defaultValue = null )
        {
            return GetInternalNullable( key, DateTimeJsonValueGetter, defaultValue );
        }

        // TimeSpan
        private static JsonValueGetter<TimeSpan> TimeSpanJsonValueGetter = ( j ) => j.TimeSpanObject;

        /// <summary>
        /// default(TimeSpan) is TimeSpan.Zero, returned for a missing or JSON-null entry.
        /// </summary>
        public TimeSpan GetTimeSpan( Key key, TimeSpan defaultValue = default( TimeSpan ) )
        {
            return GetInternal( key, TimeSpanJsonValueGetter, defaultValue );
        }

        public TimeSpan? GetTimeSpanNullable( Key key, TimeSpan? defaultValue = null )
        {
            return GetInternalNullable( key, TimeSpanJsonValueGetter, defaultValue );
        }

        // IPAddress
        private static JsonValueGetter<System.Net.IPAddress> IPAddressJsonValueGetter = ( j ) =>
        {
            // Non-string values and strings that IPAddress.TryParse rejects both produce null, and
            // GetIPAddress returns that null rather than swapping in defaultValue.
            System.Net.IPAddress address = null;

            if(j.IsString)
            {
                System.Net.IPAddress.TryParse( j.StringObject, out address );
            }

            return address;
        };

        /// <summary>
        /// defaultValue only covers a missing or JSON-null entry; a present but unparsable value
        /// gives null.
        /// </summary>
        public System.Net.IPAddress GetIPAddress( Key key, System.Net.IPAddress defaultValue = null  )
        {
            return GetInternal( key, IPAddressJsonValueGetter, defaultValue, true );
        }

        // IPAddressStruct
        private static JsonValueGetter<IPAddressStruct?> IPAddressStructJsonValueGetter = (j) =>
        {
            // Same shape as the IPAddress getter but for the nullable IPAddressStruct; a rejected
            // string leaves the result null.
            IPAddressStruct? address = null;

            if(j.IsString)
            {
                IPAddressStruct.TryParse(j.StringObject, out address);
            }

            return address;
        };

        private static JsonValueGetter<IPAddressStruct?> IPAddressStructJsonValueGetterWithWhitespaceCheck = (j) =>
        {
            IPAddressStruct? address = null;

            if(j.IsString)
            {
                // JSON.NET serializer was once including trailing spaces on serialization. For now, be compatible.
                var ip = j.StringObject.Trim();

                // A string of only whitespace trims to empty and stays null without a TryParse
                // call.
                if(!String.IsNullOrEmpty(ip))
                {
                    int index = ip.IndexOf(' ');

                    // IndexOf returns -1 when there is no space, in which case the whole trimmed
                    // string is parsed.
                    if(0 < index)
                    {
                        ip = ip.Substring(0, index);
                    }

                    IPAddressStruct.TryParse(ip, out address);
                }
            }

            return address;
        };

        /// <summary>
        /// doWhitespaceCheck picks the tolerant getter; both getters return null for non-string
        /// values, and defaultValue applies only to a missing or JSON-null entry.
        /// </summary>
        public IPAddressStruct? GetIPAddressStructNullable( Key key, IPAddressStruct? defaultValue = null, bool doWhitespaceCheck = false )
        {
            return GetInternal( key, doWhitespaceCheck ? IPAddressStructJsonValueGetterWithWhitespaceCheck : IPAddressStructJsonValueGetter, defaultValue, true );
        }

        // Float
        private static JsonValueGetter<double> FloatJsonValueGetter = ( j ) => j.FloatObject;

        /// <summary>
        /// Floating values are read as double through FloatObject and passed with the float bounds
        /// to ValidateFloat.
        /// </summary>
        public float GetFloat( Key key, float defaultValue = 0 )
        {
            double d = GetInternal( key, FloatJsonValueGetter, (double)defaultValue );

            return MathUtility.ValidateFloat( d, float.MaxValue, float.MinValue );
        }

        /// <summary>
        /// Missing key gives defaultValue, JSON null gives null, and a present double is cast to
        /// float.
        /// </summary>
        public float? GetFloatNullable( Key key, float? defaultValue = null )
        {
            double? value = GetInternalNullable( key, FloatJsonValueGetter, (double?)defaultValue );

            return (float?)value;
        }

        /// <summary>
        /// A double needs no range step, so the FloatObject value is returned directly.
        /// </summary>
        public double GetDouble( Key key, double defaultValue = 0 )
        {
            return GetInternal( key, FloatJsonValueGetter, defaultValue );
        }

        public double? GetDoubleNullable( Key key, double? defaultValue = null )
        {
            return GetInternalNullable( key, FloatJsonValueGetter, defaultValue );
        }

        // Binary
        private static JsonValueGetter<byte[]> BinaryJsonValueGetter = (j) =>
        {
            // A string is tried as hex first; if the conversion throws, the exception is swallowed
            // and control falls through to BinaryObject.
            if ( j.IsString )
            {
                try
                {
                    return StringUtility.ConvertHexStringToByteArray( j.StringObject );
                }
                catch ( Exception )
                {
                    // This signals that the string was not really a hex string.
                }
            }

            // Reached for non-string values and for strings whose hex conversion failed.
            return j.BinaryObject;
        };

        /// <summary>
        /// A missing or JSON-null entry gives defaultValue; any other entry goes through the
        /// hex-then-binary getter.
        /// </summary>
        public byte[] GetBinary( Key key, byte[] defaultValue = null )
        {
            return GetInternal( key, BinaryJsonValueGetter, defaultValue, true );
        }

        // String
        private static JsonValueGetter<string> StringJsonValueGetter = (j) => j.StringObject;

        /// <summary>
        /// A missing or JSON-null entry gives defaultValue; otherwise the entry's StringObject is
        /// returned.
        /// </summary>
        public string GetString( Key key, string defaultValue = null )
        {
            return GetInternal( key, StringJsonValueGetter, defaultValue, true );
        }

        // JsonObject
        public JsonObject GetJsonObject( Key key, JsonObject defaultValue = null )
        {
            // Returns the raw entry with no JSON-null check, so a stored JSON null comes back as
            // that JsonObject rather than as defaultValue.
            JsonObject value;

            if ( _dictionary.TryGetValue( key, out value ) )
            {
                return value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Only dictionary or byte-dictionary values are deserialized; JSON null and any other
        /// kind, such as an array or a string, give defaultValue instead of an exception.
        /// </summary>
        public T GetObject<T>( Key key, T defaultValue = null ) where T : class, IJsonReaderDictionary, new()
        {
            JsonObject jsonObject;

            if ( _dictionary.TryGetValue( key, out jsonObject ) )
            {
                if ( jsonObject.IsNull || !(jsonObject.IsDictionary || jsonObject.IsByteDictionary) )
                {
                    return defaultValue;
                }

                return DeserializeObject<T>( jsonObject );
            }

            return defaultValue;
        }

        /// <summary>
        /// Each JSON property becomes one entry keyed by its property name, with the value built by
        /// DeserializeObject, after PrepareDictionary has dealt with the missing, null and
        /// non-dictionary cases.
        /// </summary>
        public void GetDictionaryWithObjects<Value>( Key key, out Dictionary<string, Value> dictionary, Dictionary<string, Value> defaultValue = null, bool useNullDictionaryIfEmpty = true ) where Value : class, new()
        {
            IDictionary<string, JsonObject> jsonDictionary;
            // True means dictionary is already final (the default, null, empty or the reused JSON
            // dictionary); false means it is a new empty dictionary to fill.
            if ( PrepareDictionary( key, out dictionary, defaultValue, out jsonDictionary, useNullDictionaryIfEmpty ) ) return;

            foreach ( var pair in jsonDictionary )
            {
                dictionary.Add( pair.Key, DeserializeObject<Value>( pair.Value ) );
            }
        }

        // Caution: This method will reuse the JsonObject as the Value. This means that the JsonObject will contain two references--
        // one to the dictionary, and the other as the Value's key.
        public void GetDictionaryWithObjects<TKey, TValue>( Key name, out Dictionary<TKey, TValue> dictionary, Dictionary<TKey, TValue> defaultValue = null, bool useNullDictionaryIfEmpty = true ) where TValue : class, IKey, IJsonReaderDictionary, new()
        {
            IDictionary<string, JsonObject> jsonDictionary;
            if ( PrepareDictionary( name, out dictionary, defaultValue, out jsonDictionary, useNullDictionaryIfEmpty ) ) return;

            foreach ( KeyValuePair<string, JsonObject> pair in jsonDictionary )
            {
                // The dictionary key comes from the deserialized value's Key property, not from
                // the JSON property name.
                TValue value = DeserializeObject<TValue>( pair.Value );

                // The double cast through object is an unboxing or reference cast, so Key's
                // runtime type must be exactly TKey, and two values with the same Key make Add
                // throw.
                dictionary.Add( (TKey)(object)value.Key, value );
            }
        }

        /// <summary>
        /// Integer-keyed dictionaries are stored as a flat JSON array of alternating keys and
        /// values: [3, {...}, 7, {...}] gives keys 3 and 7, each mapped to its deserialized object.
        /// </summary>
        public void GetDictionaryWithObjects<Value>( Key key, out Dictionary<byte, Value> dictionary, bool useNullDictionaryIfEmpty = true ) where Value : class, new()
        {
            // For a missing, null or empty entry, jsonArray can be null or empty while dictionary
            // is null or empty depending on useNullDictionaryIfEmpty, so length becomes 0 and
            // nothing is added.
            var jsonArray = GetDictionaryAsList( key, out dictionary, useNullDictionaryIfEmpty );

            int length = ( jsonArray != null ? jsonArray.Count : 0 );

            // Steps by two over key/value pairs; Add throws if the same key appears twice in the
            // array.
            for ( int index = 0; index < length; index += 2 )
            {
                dictionary.Add( (byte)jsonArray[index].IntegerObject, DeserializeObject<Value>( jsonArray[index + 1] ) );
            }
        }

        public void GetDictionaryWithObjects<Value>( Key key, out Dictionary<short, Value> dictionary, bool useNullDictionaryIfEmpty = true ) where Value : class, new()
        {
            var jsonArray = GetDictionaryAsList( key, out dictionary, useNullDictionaryIfEmpty );

            int length = ( jsonArray != null ? jsonArray.Count : 0 );

            if ( 0 < length )
            {
                for ( int index = 0; index < length; index += 2 )
                {
                    dictionary.Add( (short)jsonArray[index].IntegerObject, DeserializeObject<Value>( jsonArray[index + 1] ) );
                }
            }
        }

        /// <summary>
        /// Same alternating-array layout as the byte variant, with each key read through
        /// IntegerObject and cast to int.
        /// </summary>
        public void GetDictionaryWithObjects<Value>( Key key, out Dictionary<int, Value> dictionary, bool useNullDictionaryIfEmpty = true ) where Value : class, new()
        {
            var jsonArray = GetDictionaryAsList( key, out dictionary, useNullDictionaryIfEmpty );

            int length = ( jsonArray != null ? jsonArray.Count : 0 );

            for ( int index = 0; index < length; index += 2 )
            {
                dictionary.Add( (int)jsonArray[index].IntegerObject, DeserializeObject<Value>( jsonArray[index + 1] ) );
            }
        }

        public void GetDictionaryWithObjects<Value>( Key key, out Dictionary<long, Value> dictionary, bool useNullDictionaryIfEmpty = true ) where Value : class, new()
        {
            var jsonArray = GetDictionaryAsList( key, out dictionary, useNullDictionaryIfEmpty );

            int length = ( jsonArray != null ? jsonArray.Count : 0 );

            for ( int index = 0; index < length; index += 2 )
            {
                dictionary.Add( jsonArray[index].IntegerObject, DeserializeObject<Value>( jsonArray[index + 1] ) );
            }
        }

        /// <summary>
        /// String-to-string map: each property's StringObject is stored under the property name.
        /// </summary>
        public void GetDictionary( Key key, out Dictionary<string, string> dictionary, Dictionary<string, string> defaultValue = null, bool useNullDictionaryIfEmpty = true )
        {
            IDictionary<string, JsonObject> jsonDictionary;
            if ( PrepareDictionary( key, out dictionary, defaultValue,
                out jsonDictionary, useNullDictionaryIfEmpty ) ) return;


            foreach ( var pair in jsonDictionary )
            {
                dictionary.Add( pair.Key, pair.Value.StringObject );
            }
        }

        /// <summary>
        /// Each value is converted by DeserializeStruct; the type code is computed once, outside
        /// the loop.
        /// </summary>
        public void GetDictionary<Value>( Key key, out Dictionary<string, Value> dictionary, Dictionary<string, Value> defaultValue = null, bool useNullDictionaryIfEmpty = true )
            where Value : struct
        {
            IDictionary<string, JsonObject> jsonDictionary;
            if ( PrepareDictionary( key, out dictionary, defaultValue, out jsonDictionary, useNullDictionaryIfEmpty ) ) return;

            var type = typeof(Value);
            TypeCode typeCode = Type.GetTypeCode( type );

            foreach ( var pair in jsonDictionary )
            {
                dictionary.Add( pair.Key, (Value)DeserializeStruct( pair.Value, typeCode, type.Name ) );
            }
        }

        /// <summary>
        /// Reads the same flat alternating array as the object variants, but values are converted
        /// as structs, and a repeated key overwrites the earlier value instead of throwing.
        /// </summary>
        public void GetDictionaryFromList<Value>( Key key, out Dictionary<byte, Value> dictionary )
            where Value : struct
        {
            PopulateDictionaryFromList( key, out dictionary, ( json ) => (byte)json.IntegerObject );
        }

        public void GetDictionaryFromList<Value>( Key key, out Dictionary<short, Value> dictionary )
            where Value : struct
        {
            PopulateDictionaryFromList( key, out dictionary, ( json ) => (short)json.IntegerObject );
        }

        public void GetDictionaryFromList<Value>( Key key, out Dictionary<int, Value> dictionary )
            where Value : struct
        {
            PopulateDictionaryFromList( key, out dictionary, ( json ) => (int)json.IntegerObject );
        }

        public void GetDictionaryFromList<Value>( Key key, out Dictionary<long, Value> dictionary )
            where Value : struct
        {
            PopulateDictionaryFromList( key, out dictionary, ( json ) => json.IntegerObject );
        }

        /// <summary>
        /// The source here is a JSON dictionary whose property names are parsed with short.Parse; a
        /// name like "abc" or "40000" throws, and names that parse to the same number, such as "1"
        /// and "01", collapse into one entry holding the later value.
        /// </summary>
        public void GetDictionary( Key key, out Dictionary<short, string> dictionary )
        {
            PopulateDictionaryFromDictionary( key
                , out dictionary
                , ( jsonKey ) => short.Parse( jsonKey )
                , ( jsonValue ) => jsonValue.StringObject );
        }

        /// <summary>
        /// Property names are parsed with int.Parse, with the same throw and overwrite behaviour as
        /// the short variant.
        /// </summary>
        public void GetDictionary( Key key, out Dictionary<int, string> dictionary)
        {
            PopulateDictionaryFromDictionary( key
                , out dictionary
                , ( jsonKey ) => int.Parse( jsonKey )
                , ( jsonValue ) => jsonValue.StringObject );
        }

        /// <summary>
        /// Property names are parsed with long.Parse, with the same throw and overwrite behaviour
        /// as the short variant.
        /// </summary>
        public void GetDictionary( Key key, out Dictionary<long, string> dictionary)
        {
            PopulateDictionaryFromDictionary( key
                , out dictionary
                , ( jsonKey ) => long.Parse( jsonKey )
                , ( jsonValue ) => jsonValue.StringObject );
        }

        /// <summary>
        /// maxCount caps the items read only when it is positive and below the array length: 10
        /// items with maxCount 4 read 4, while maxCount 0 or -1 reads all 10.
        /// </summary>
        public void GetListWithObjects<Value>( Key key, out List<Value> list, List<Value> defaultValue = null, int? maxCount = null, bool useNullListIfEmpty = true ) where Value : class, new()
        {
            IList<JsonObject> jsonList;
            if ( PrepareList( key, out list, defaultValue, out jsonList, useNullListIfEmpty ) ) return;

            int length = jsonList.Count;

            if ( maxCount.HasValue && length > maxCount.Value && maxCount.Value > 0 )
            {
                length = maxCount.Value;
            }

            for ( int index = 0; index < length; ++index )
            {
                list.Add( DeserializeObject<Value>( jsonList[index] ) );
            }
        }

        /// <summary>
        /// Applies the same maxCount rule as GetListWithObjects, storing each item's StringObject.
        /// </summary>
        public void GetStringList( Key key, out List<string> list, List<string> defaultValue = null, int? maxCount = null, bool useNullListIfEmpty = true )
        {
            IList<JsonObject> jsonList;
            if ( PrepareList( key, out list, defaultValue, out jsonList, useNullListIfEmpty ) ) return;

            int length = jsonList.Count;

            if ( maxCount.HasValue && length > maxCount.Value && maxCount.Value > 0 )
            {
                length = maxCount.Value;
            }

            for ( int index = 0; index < length; ++index )
            {
                list.Add( jsonList[index].StringObject );
            }
        }

        /// <summary>
        /// Each item goes through Convert.ChangeType with Value's TypeCode, so for List&lt;int&gt;
        /// a stored number comes back as Int32.
        /// </summary>
        public void GetList<Value>( Key key, out List<Value> list, List<Value> defaultValue = null, bool useNullListIfEmpty = true )
            where Value : struct
        {
            IList<JsonObject> jsonList;
            if ( PrepareList( key, out list, defaultValue, out jsonList, useNullListIfEmpty ) ) return;

            var type = typeof(Value);
            TypeCode typeCode = Type.GetTypeCode( type );

            foreach ( var item in jsonList )
            {
                list.Add( (Value)DeserializeStruct( item, typeCode, type.Name ) );
            }
        }

        /// <summary>
        /// PrepareArray allocates the array at the JSON length and it is filled by index; an empty
        /// JSON array gives null, not a zero-length array.
        /// </summary>
        public void GetArray<Value>( Key key, out Value[] array, Value[] defaultValue = null )
            where Value : struct
        {
            IList<JsonObject> jsonList;
            if ( PrepareArray( key, out array, defaultValue, out jsonList ) ) return;

            var type = typeof(Value);
            TypeCode typeCode = Type.GetTypeCode( type );

            int length = jsonList.Count;

            for ( int index = 0; index < length; ++index )
            {
                array[index] = (Value)DeserializeStruct( jsonList[index], typeCode, type.Name );
            }
        }

        /// <summary>
        /// Same allocation rule as GetArray; items that are JSON null become null elements because
        /// DeserializeObject returns null for them.
        /// </summary>
        public void GetArrayWithObjects<Value>( Key key, out Value[] array, Value[] defaultValue = null )
            where Value : class, new()
        {
            IList<JsonObject> jsonList;
            if ( PrepareArray( key, out array, defaultValue, out jsonList ) ) return;

            int length = jsonList.Count;

            for ( int index = 0; index < length; ++index )
            {
                array[index] = DeserializeObject<Value>( jsonList[index] );
            }
        }

        /// <summary>
        /// Unlike GetObject, every present entry goes to DeserializeObject, so JSON null gives null
        /// rather than defaultValue, and a value the target type cannot read throws.
        /// </summary>
        public T Get<T>( Key key, T defaultValue = null )
            where T : class, new()
        {
            JsonObject jsonObject;

            if ( _dictionary.TryGetValue( key, out jsonObject ) == true )
            {
                return DeserializeObject<T>( jsonObject );
            }

            return defaultValue;
        }

        /// <summary>
        /// Wrapping stores the whole object under one key, so a top-level value that is not a
        /// dictionary can still be read; without wrapping the object must itself be a dictionary.
        /// </summary>
        private void InitializeFromJson( JsonObject json, bool wrapInDictionary )
        {
            if ( wrapInDictionary )
            {
                _dictionary = new Dictionary<Key, JsonObject>();
                // IsAssignableFrom(typeof(string)) holds when Key is string or object.
                if ( typeof(Key).IsAssignableFrom( typeof(string) ) )
                {
                    _dictionary.Add( (Key)(object)WrappedDictionary, json );
                }
                else
                {
                    _dictionary.Add( (Key)(object)WrappedByteDictionary, json );
                }
            }
            else if ( json.IsDictionary )
            {
                // The cast goes through object, so if Key does not match the runtime dictionary's
                // key type the cast throws InvalidCastException.
                _dictionary = (IDictionary<Key, JsonObject>)(object)json.DictionaryObject;
            }
            else if ( json.IsByteDictionary )
            {
                // The same cast rule applies to the byte-keyed dictionary.
                _dictionary = (IDictionary<Key, JsonObject>)(object)json.ByteDictionaryObject;
            }
            else
            {
                throw new JsonDeserializerException( "Unable to deserialize JSON because it is not a dictionary." );
            }
        }

        /// <summary>
        /// Shared path for non-nullable scalars and reference types: a missing key or JSON null
        /// returns defaultValue, and otherwise the getter alone decides the value, which for IP
        /// addresses can itself be null.
        /// </summary>
        private T GetInternal<T>( Key key, JsonValueGetter<T> getter, T defaultValue, bool allowNull = false )
        {
            JsonObject jsonObject;

            if ( _dictionary.TryGetValue( key, out jsonObject ) == true )
            {
                if ( jsonObject.IsNull )
                {
                    return defaultValue;
                }

                return getter( jsonObject );
            }

            return defaultValue;
        }

        /// <summary>
        /// Separates a missing key from an explicit JSON null: GetIntNullable(k, 5) returns 5 when
        /// k is absent but null when k holds JSON null.
        /// </summary>
        private T? GetInternalNullable<T>( Key key, JsonValueGetter<T> getter, T? defaultValue ) where T : struct
        {
            JsonObject jsonObject;

            if ( _dictionary.TryGetValue( key, out jsonObject ) == true )
            {
                if ( jsonObject.IsNull )
                {
                    return null;
                }

                return getter( jsonObject );
            }

            return defaultValue;
        }


        /// <summary>
        /// Overload that fixes the result's key type to string and forwards to the general version.
        /// </summary>
        private bool PrepareDictionary<Value>( Key key, out Dictionary<string, Value> dictionary, Dictionary<string, Value> defaultValue, out IDictionary<string, JsonObject> jsonDictionary, bool useNullDictionaryIfEmpty = true )
        {
            return PrepareDictionary<string, Value>( key, out dictionary, defaultValue, out jsonDictionary, useNullDictionaryIfEmpty );
        }

        /// <summary>
        /// The return value tells the caller whether dictionary is final; only a present JSON
        /// dictionary whose element type is not JsonObject returns false, along with a new empty
        /// dictionary.
        /// </summary>
        private bool PrepareDictionary<TKey, TValue>( Key key, out Dictionary<TKey, TValue> dictionary, Dictionary<TKey, TValue> defaultValue, out IDictionary<string, JsonObject> jsonDictionary, bool useNullDictionaryIfEmpty = true )
        {
            jsonDictionary = null;

            JsonObject jsonObject;

            if ( !_dictionary.TryGetValue( key, out jsonObject ) )
            {
                // With useNullDictionaryIfEmpty false, a missing key never yields null: the
                // caller's default if there is one, otherwise a new empty dictionary.
                dictionary = ( useNullDictionaryIfEmpty ? defaultValue : defaultValue ?? new Dictionary<TKey, TValue>() );
                return true;
            }

            // Catches a null reference stored in the lookup; a JsonObject that represents JSON
            // null is not caught here and goes on to the IsDictionary check.
            if ( jsonObject == null )
            {
                dictionary = ( useNullDictionaryIfEmpty ? null : new Dictionary<TKey, TValue>() );
                return true;
            }

            if ( jsonObject.IsDictionary )
            {
                jsonDictionary = jsonObject.DictionaryObject;

                // When JsonObject values are requested, the parsed dictionary is handed back
                // directly instead of being rebuilt entry by entry.
                if ( typeof(TValue) == typeof(JsonObject) )
                {
                    dictionary = (Dictionary<TKey, TValue>)(object)jsonDictionary;
                    return true;
                }

                dictionary = new Dictionary<TKey, TValue>();
                return false;
            }

            // Any other kind of value, such as an array or a string, fails with the key in the
            // message.
            throw new JsonDeserializerException( string.Format( CultureInfo.InvariantCulture, "Failed to convert item \"{0}\" to a dictionary.", key ) );
        }

        /// <summary>
        /// Same contract as PrepareDictionary for lists, with one addition: an empty JSON array is
        /// treated like a null entry and ends processing.
        /// </summary>
        private bool PrepareList<Value>( Key key, out List<Value> list, List<Value> defaultValue, out IList<JsonObject> jsonList, bool useNullListIfEmpty = true )
        {
            jsonList = null;

            JsonObject jsonObject;

            if ( !_dictionary.TryGetValue( key, out jsonObject ) )
            {
                list = ( useNullListIfEmpty ? defaultValue : defaultValue ?? new List<Value>() );
                return true;
            }

            if ( jsonObject == null )
            {
                list = ( useNullListIfEmpty ? null : new List<Value>() );
                return true;
            }

            if ( jsonObject.IsArray )
            {
                jsonList = jsonObject.ArrayObject;

                int length = jsonList.Count;

                if ( 0 < length )
                {
                    if ( typeof(Value) == typeof(JsonObject) )
                    {
                        list = (List<Value>)(object)jsonList;
                        return true;
                    }

                    // Capacity is set to the JSON length so filling the list does not regrow it.
                    list = new List<Value>( jsonList.Count );
                    return false;
                }

                list = ( useNullListIfEmpty ? null : new List<Value>() );
                return true;
            }

            throw new JsonDeserializerException( string.Format( CultureInfo.InvariantCulture, "Failed to convert item \"{0}\" to a list.", key ) );
        }

        /// <summary>
        /// Array form of PrepareList without a flag: a missing key gives defaultValue, and a null
        /// entry or empty array gives null.
        /// </summary>
        private bool PrepareArray<Value>( Key key, out Value[] array, Value[] defaultValue, out IList<JsonObject> jsonList )
        {
            jsonList = null;

            JsonObject jsonObject;

            if ( !_dictionary.TryGetValue( key, out jsonObject ) )
            {
                array = defaultValue;
                return true;
            }

            if ( jsonObject == null )
            {
                array = null;
                return true;
            }

            if ( jsonObject.IsArray )
            {
                jsonList = jsonObject.ArrayObject;

                int length = jsonList.Count;

                if ( 0 < length )
                {
                    if ( typeof(Value) == typeof(JsonObject) )
                    {
                        var jsonArray = (List<Value>)(object)jsonList;

                        // For JsonObject elements the JSON list is turned into a new array with
                        // ToArray and processing stops.
                        array = jsonArray.ToArray();
                        return true;
                    }

                    array = new Value[jsonList.Count];
                    return false;
                }

                array = null;
                return true;
            }

            throw new JsonDeserializerException( string.Format( CultureInfo.InvariantCulture, "Failed to convert item \"{0}\" to an array.", key ) );
        }

        /// <summary>
        /// Public, so callers can also deserialize loose JsonObjects; both a null reference and
        /// JSON null give null.
        /// </summary>
        public T DeserializeObject<T>( JsonObject value )
            where T : class, new()
        {
            if ( value?.IsNull ?? true )
            {
                return default(T);
            }

            T target = new T();

            // Readers are tried from most specific to most general: the byte-dictionary reader
            // only for a byte dictionary, the string-dictionary reader only for a dictionary, and
            // finally IJsonReader with the whole value.
            var byteJsonReader = target as IJsonReaderByteDictionary;
            if ( byteJsonReader != null && value.IsByteDictionary )
            {
                byteJsonReader.Read( value.ByteDictionaryObject );
            }
            else
            {
                var jsonReader = target as IJsonReaderDictionary;
                if ( jsonReader != null && value.IsDictionary )
                {
                    jsonReader.Read( value.DictionaryObject );
                }
                else
                {
                    var reader = target as IJsonReader;
                    if ( reader != null )
                    {
                        reader.Read( value );
                    }
                    else
                    {
                        // A type that implements only one dictionary interface but gets a value of
                        // the other shape, and not IJsonReader, also ends here.
                        throw new JsonDeserializerException( string.Format( CultureInfo.InvariantCulture,
                            "Unable to deserialize class {0}. It does not implement IJsonReaderByteDictionary, IJsonReaderDictionary, or IJsonReader.", typeof(T).Name ) );
                    }
                }
            }

            return target;
        }

        /// <summary>
        /// Returns the converted value boxed as object; callers cast it back to Value, which
        /// matches because ChangeType produced the type given by typeCode.
        /// </summary>
        private object DeserializeStruct( JsonObject jsonObject, TypeCode typeCode, string typeName )
        {
            if ( jsonObject == null )
            {
                throw new JsonDeserializerException( string.Format( CultureInfo.InvariantCulture, "Unable to deserialize struct {0}. Encountered a null JsonObject when expecting a numeric value or boolean.", typeName ) );
            }

            object value = jsonObject.Value;

            // Convert.ChangeType throws on incompatible or out-of-range input; for example, if
            // Value holds 70000, TypeCode.Int16 raises OverflowException.
            return Convert.ChangeType( value, typeCode );
        }

        /// <summary>
        /// Wraps PrepareList for the flat key/value array format; the element type passed is
        /// object, so PrepareList never takes its JsonObject shortcut and returns false only when a
        /// non-empty array is present.
        /// </summary>
        private IList<JsonObject> GetDictionaryAsList<Tkey, TValue>( Key key, out Dictionary<Tkey, TValue> dictionary, bool useNullDictionaryIfEmpty = true )
        {
            List<object> list;
            IList<JsonObject> jsonList;

            if ( PrepareList( key, out list, default(List<object>), out jsonList ) )
            {
                // Missing, null or empty entries give a null or empty dictionary, and the returned
                // list may then be null, which every caller treats as length 0.
                dictionary = ( useNullDictionaryIfEmpty ? null : new Dictionary<Tkey, TValue>() );
            }
            else
            {
                // Capacity is sized from the array's item count before the pairs are added.
                dictionary = new Dictionary<Tkey, TValue>( jsonList.Count + 1 );
            }

            return jsonList;
        }

        /// <summary>
        /// Computes Value's TypeCode once and builds a value getter around DeserializeStruct for
        /// the general overload.
        /// </summary>
        private void PopulateDictionaryFromList<TKey, TValue>( Key key, out Dictionary<TKey, TValue> dictionary, JsonValueGetter<TKey> getKey )
            where TValue : struct
        {
            var type = typeof(TValue);
            TypeCode typeCode = Type.GetTypeCode( type );

            PopulateDictionaryFromList( key, out dictionary, getKey, ( json ) => (TValue)DeserializeStruct( json, typeCode, type.Name ) );
        }

        private void PopulateDictionaryFromList<TKey, TValue>( Key key, out Dictionary<TKey, TValue> dictionary, JsonValueGetter<TKey> getKey, JsonValueGetter<TValue> getValue, bool useNullDictionaryIfEmpty = true )
        {
            var jsonArray = GetDictionaryAsList( key, out dictionary, useNullDictionaryIfEmpty );

            // Needed because with useNullDictionaryIfEmpty a missing, null or empty entry leaves
            // dictionary null.
            if ( dictionary != null )
            {
                int length = ( jsonArray != null ? jsonArray.Count : 0 );

                for ( int index = 0; index < length; index += 2 )
                {
                    // Uses the indexer rather than Add, so a repeated key keeps the value from its
                    // last pair.
                    dictionary[getKey( jsonArray[index] )] = getValue( jsonArray[index + 1] );
                }
            }
        }

        /// <summary>
        /// Passes a typed null as the default so a missing entry becomes null or empty according to
        /// the flag, and getKey converts each string property name.
        /// </summary>
        private void PopulateDictionaryFromDictionary<TKey, TValue>( Key key, out Dictionary<TKey, TValue> dictionary, JsonKeyGetter<TKey> getKey, JsonValueGetter<TValue> getValue, bool useNullDictionaryIsEmpty = true )
        {
            IDictionary<string, JsonObject> jsonDictionary;
            if ( PrepareDictionary( key, out dictionary, (Dictionary<TKey, TValue>)null, out jsonDictionary, useNullDictionaryIsEmpty ) ) return;

            foreach ( var pair in jsonDictionary )
            {
                dictionary[getKey( pair.Key )] = getValue( pair.Value );
            }
        }
    }
}
