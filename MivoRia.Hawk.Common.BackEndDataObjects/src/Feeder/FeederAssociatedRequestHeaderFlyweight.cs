/*
 * Holds one HTTP request header entry for a feeder: a header-type id, a value, an optional custom
 * header name and an optional child-host pattern. The base Version decides both the length limits
 * the setters pass on and the serialized layout. Versions above 3 go through JsonObject.WriteBson
 * and ReadBson; versions 1 to 3 use a fixed binary field order, and an older positional JSON array
 * is also supported. The string-keyed and byte-keyed dictionary Write/Read pairs use short keys,
 * and the synthetic-node test methods reuse them. Randomize picks a version and a type id, then
 * draws a value from that type's candidate pool. GetHeaderKeyString and GetHeaderString turn the
 * type id into a header line through the static name dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using static MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeMacroUtility;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;


namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// FeederAssociatedRequestHeaderFlyweight
    /// </summary>
    [CPDataContract(4)]
    [DataContract]
	[SuppressMessage("Microsoft.Design", "CA1036")]
    public class FeederAssociatedRequestHeaderFlyweight :
        BaseVersionedData, 
        IBinaryReaderWriterNoEndOfRecord,
        ICloneable,
        IComparable<FeederAssociatedRequestHeaderFlyweight>,
        IEquatable<FeederAssociatedRequestHeaderFlyweight>,
        IJsonReaderWriter,
        IFeederSyntheticNodeTestDictionaryReaderWriter,
        IFeederSyntheticNodeTestByteDictionaryReaderWriter, 
        IDataValidator,
        IKey,
        IRandomize,
        IMonitorHeaderContentFooterPivoted
    {
        #region Version
        /// <summary>
        /// Version 4 is the first where WriteNoEndOfRecord and ReadNoEndOfRecord switch to BSON,
        /// since they branch on version &gt; 3.
        /// </summary>
        public const byte CurrentVersionValue = 4;
        #endregion

        #region Class Name
        /// <summary>
        /// Prefix for every Randomize key below, so each key reads as
        /// "FeederAssociatedRequestHeaderFlyweight.&lt;Field&gt;".
        /// </summary>
        public const string ClassName = "FeederAssociatedRequestHeaderFlyweight";
        #endregion

        #region Randomize Tuning

        /// <summary>
        /// GetVersionParameters passes this key on to RandomizeUtility.GetVersionParameters along
        /// with CurrentVersionValue.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";
        /// <summary>
        /// The only candidate listed is CurrentVersionValue, which Randomize reads first through
        /// RandomByte.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        public const string RandomizeAcceptKey = ClassName + ".Accept";
        /// <summary>
        /// Candidate values used by Randomize when the type id is Accept.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAccept = new RandomizeParameter(RandomizeAcceptKey,
            "*/*",
            "text/html",
            "text/plain",
            "image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, application/x-shockwave-flash, application/x-silverlight, application/x-ms-application, application/x-ms-xbap, application/vnd.ms-xpsdocument, application/xaml+xml, application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, */*"
            );

        public const string RandomizeAcceptCharSetKey = ClassName + ".AcceptCharSet";
        /// <summary>
        /// A null candidate can leave RequestValue null; when that happens, Randomize skips the
        /// child-host pattern step.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAcceptCharSet = new RandomizeParameter(RandomizeAcceptCharSetKey, null, "iso-8859-5, unicode-1-1");

        public const string RandomizeAcceptEncodingKey = ClassName + ".AcceptEncoding";
        private static readonly RandomizeParameter RandomizeAcceptEncoding = new RandomizeParameter(RandomizeAcceptEncodingKey, "*", "gzip", "gzip, deflate", "deflate", "compress");

        public const string RandomizeAcceptLanguageKey = ClassName + ".AcceptLanguage";
        private static readonly RandomizeParameter RandomizeAcceptLanguage = new RandomizeParameter(RandomizeAcceptLanguageKey, "en-us", "en-gb", "es, en-us");

        public const string RandomizeCacheControlKey = ClassName + ".CacheControl";
        private static readonly RandomizeParameter RandomizeCacheControl = new RandomizeParameter(RandomizeCacheControlKey, null, "no-cache", "no-store", "only-if-cached", "max-age=3600", "max-stale=86400", "min-fresh=7200", "private, community=\"UCI\"");

        public const string RandomizeConnectionKey = ClassName + ".Connection";
        private static readonly RandomizeParameter RandomizeConnection = new RandomizeParameter(RandomizeConnectionKey, "Keep-Alive", "close");

        public const string RandomizeCookieKey = ClassName + ".Cookie";
        /// <summary>
        /// Null is listed twice among the four cookie candidates.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCookie = new RandomizeParameter(RandomizeCookieKey, null, null, "id=12345", "user=John Doe");

        public const string RandomizeCustomKey = ClassName + ".Custom";
        /// <summary>
        /// Pool for Custom header values, drawn through EnglishStringRandomizeParameter in mixed
        /// case.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCustom = new EnglishStringRandomizeParameter(RandomizeCustomKey, RandomizeStringCase.Mixed, 8, 1024);

        public const string RandomizeDnsOverrideKey = ClassName + ".DnsOverride";
        private static readonly RandomizeParameter RandomizeDnsOverride = new EnglishStringRandomizeParameter(RandomizeDnsOverrideKey, RandomizeStringCase.LowerCase, 8, 32);


        public const string RandomizeDnsResolverOverrideKey = ClassName + ".DnsResolverOverride";
        /// <summary>
        /// Resolver override candidates, which include null.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDnsResolverOverride = new RandomizeParameter(RandomizeDnsResolverOverrideKey, null, "8.8.8.8", "208.67.222.222", "208.67.220.220", "68.105.28.12", "68.105.29.12", "68.105.28.11");

        public const string RandomizeHostKey = ClassName + ".Host";
        private static readonly RandomizeParameter RandomizeHost = new EnglishStringRandomizeParameter(RandomizeHostKey, RandomizeStringCase.UpperCase, 8, 32);

        public const string RandomizeHasHeaderNameKey = ClassName + ".HasHeaderName";
        /// <summary>
        /// Read with RandomBoolean only in the Custom branch of Randomize, to decide whether a
        /// custom header name is set.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasHeaderName = new RandomizeParameter(RandomizeHasHeaderNameKey, 1L);

        public const string RandomizeHeaderNameKey = ClassName + ".HeaderName";
        private static readonly RandomizeParameter RandomizeHeaderName = new EnglishStringRandomizeParameter(RandomizeHeaderNameKey, RandomizeStringCase.UpperCase, 8, 32);

        public const string RandomizePragmaKey = ClassName + ".Pragma";
        private static readonly RandomizeParameter RandomizePragma = new RandomizeParameter(RandomizePragmaKey, null, "no-cache");

        public const string RandomizeReferrerKey = ClassName + ".Referer";
        private static readonly RandomizeParameter RandomizeReferrer = new RandomizeParameter(RandomizeReferrerKey, null, null, "http://www.google.com", "http://www.facebook.com");


        public const string RandomizeRequestHeaderTypeIdKey = ClassName + ".RequestHeaderTypeId";
        /// <summary>
        /// Only UserAgent and Host are listed here as candidate type ids for Randomize.
        /// </summary>
        private static readonly RandomizeParameter RandomizeRequestHeaderTypeId = new RandomizeParameter(RandomizeRequestHeaderTypeIdKey,
            (int)AvailableRequestHeaderType.UserAgent,
            (int)AvailableRequestHeaderType.Host
            );


        public const string RandomizeRequestDelayKey = ClassName + ".RequestDelay";
        /// <summary>
        /// RandomShort reads this pool, and both listed values fit in a short (at most 32767).
        /// </summary>
        private static readonly RandomizeParameter RandomizeRequestDelay = new RandomizeParameter(RandomizeRequestDelayKey, 1L, 20000L);

        public const string RandomizeRequestOverrideKey = ClassName + ".RequestOverride";
        private static readonly RandomizeParameter RandomizeRequestOverride = new EnglishStringRandomizeParameter(RandomizeRequestOverrideKey, RandomizeStringCase.UpperCase, 8, 32);

        public const string RandomizeUserAgentKey = ClassName + ".UserAgent";
        internal static readonly RandomizeParameter RandomizeUserAgent = new RandomizeParameter(RandomizeUserAgentKey, "Mozilla/4.0", "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1; .NET CLR 1.1.4322; .NET CLR 2.0.50727; MS-RTC LM 8; .NET CLR 3.0.04506.648; .NET CLR 3.5.21022; InfoPath.2; .NET CLR 3.0.4506.2152; .NET CLR 3.5.30729)");

        public const string RandomizeHasChildHostPatternKey = ClassName + ".HasChildHostPattern";
        /// <summary>
        /// Four 0 entries and one 1 entry, read through RandomBoolean once a version above 1 has a
        /// non-null value.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasChildHostPattern = new RandomizeParameter(RandomizeHasChildHostPatternKey, 0L, 0L, 0L, 0L, 1L);

        public const string RandomizeChildHostPatternKey = ClassName + ".ChildHostPattern";
        private static readonly RandomizeParameter RandomizeChildHostPattern = new EnglishStringRandomizeParameter(RandomizeChildHostPatternKey, RandomizeStringCase.LowerCase, 8, 16);

        /// <summary>
        /// Maps each fixed header type to the name written on the wire. Custom has no entry, so
        /// GetHeaderKeyString falls back to _headerName for it.
        /// </summary>
        private static readonly Dictionary<AvailableRequestHeaderType, string> _dictionaryNonCustomRequestHeaderKeys;

        [SuppressMessage("Microsoft.Performance", "CA1810")]
        static FeederAssociatedRequestHeaderFlyweight()
        {
            //dictionary initialization
            _dictionaryNonCustomRequestHeaderKeys = new Dictionary<AvailableRequestHeaderType, string>(41);
            // The static constructor fills these names once before any instance is used. The
            // capacity of 41 is above the 16 entries added.
            _dictionaryNonCustomRequestHeaderKeys[AvailableRequestHeaderType.Accept] = "Accept";
            _dictionaryNonCustomRequestHeaderKeys[AvailableRequestHeaderType.AcceptCharset] = "Accept-Charset";
            _dictionaryNonCustomRequestHeaderKeys[AvailableRequestHeaderType.AcceptEncoding] = "Accept-Encoding";
            _dictionaryNonCustomRequestHeaderKeys[AvailableRequestHeaderType.AcceptLanguage] = "Accept-Language";
            _dictionaryNonCustomRequestHeaderKeys[AvailableRequestHeaderType.CacheControl] = "Cache-Control";
            _dictionaryNonCustomRequestHeaderKeys[AvailableRequestHeaderType.Connection] = "Connection";
            _dictionaryNonCustomRequestHeaderKeys[AvailableRequestHeaderType.Cookie] = "Cookie";
            _dictionaryNonCustomRequestHeaderKeys[AvailableRequestHeaderType.DnsOverride] = "Dns-Override";
            _dictionaryNonCustomRequestHeaderKeys[AvailableRequestHeaderType.DnsResolverOverride] = "Dns-Resolver-Override";
            _dictionaryNonCustomRequestHeaderKeys[AvailableRequestHeaderType.Host] = "Host";
            _dictionaryNonCustomRequestHeaderKeys[AvailableRequestHeaderType.Pragma] = "Pragma";
            // Referrer maps to the HTTP spelling "Referer".
            _dictionaryNonCustomRequestHeaderKeys[AvailableRequestHeaderType.Referrer] = "Referer";
            _dictionaryNonCustomRequestHeaderKeys[AvailableRequestHeaderType.RequestBlock] = "Request-Block";
            _dictionaryNonCustomRequestHeaderKeys[AvailableRequestHeaderType.RequestDelay] = "Request-Delay";
            _dictionaryNonCustomRequestHeaderKeys[AvailableRequestHeaderType.RequestOverride] = "Request-Override";
            _dictionaryNonCustomRequestHeaderKeys[AvailableRequestHeaderType.UserAgent] = "User-Agent";
        }
        #endregion

        #region Json Serialization

        /// <summary>
        /// The positional array from Write(out JsonObject) has 4 entries up to version 1.
        /// </summary>
        private const int JsonSizeV1 = 4; // Version, Header-Type, Header-Name, Header-Value
        /// <summary>
        /// From version 2 the array gains a fifth entry, the child-host pattern.
        /// </summary>
        private const int JsonSizeV2 = 5; // Version, Header-Type, Header-Name, Header-Value, Child-Host-Pattern

        /// <summary>
        /// Version 3 adds no array entry, so it keeps the version 2 size.
        /// </summary>
        private const int JsonSizeV3 = 5; // Version, Header-Type, Header-Name, Header-Value, Child-Host-Pattern

        #region bson key

        /// <summary>
        /// Short keys for the string-keyed dictionary format. Renaming one means data written under
        /// the old key is no longer found on Read.
        /// </summary>
        private const string JsonKeyRequestHeaderTypeId = "I";
        private const string JsonKeyRequestValue = "RV";
        private const string JsonKeyHeaderName = "HN";
        private const string JsonKeyChildHostPattern = "CHP";

        #endregion

        #region bson byte key

        /// <summary>
        /// Byte keys that mirror the string keys for the byte-keyed dictionary format. The same
        /// rule applies: changing a number breaks reading data already written.
        /// </summary>
        private const byte ByteKeyRequestHeaderTypeId = 1;
        private const byte ByteKeyRequestValue = 2;
        private const byte ByteKeyHeaderName = 3;
        private const byte ByteKeyChildHostPattern = 4;

        #endregion

        #endregion

        #region JSON
        /// <summary>
        /// Gets the json size.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public virtual int JsonSize
        {
            get
            {
                // Reads Version once, so both comparisons see the same value.
                byte version = Version;
                // Version 4 or 3 gives 5, version 2 gives 5, and version 1 or 0 gives 4.
                var retVal = version > 2 ? JsonSizeV3 : version > 1 ? JsonSizeV2 : JsonSizeV1;
                return retVal;
            }
        }
        #endregion

        #region BaseVersionedData
        /// <summary>
        /// Gets estimated size of the dictionary to use when creating the dictionary.
        /// </summary>
        public override int DictionaryCapacity => 11;

        /// <summary>
        /// Gets the current version.
        /// </summary>
        public override byte CurrentVersion => CurrentVersionValue;
		#endregion

		#region Member Access

        /// <summary>
        /// The setter stores the raw byte without checks. IsDataValid only requires it to be above
        /// zero.
        /// </summary>
        [CPMember(1, TypeOverride = typeof(AvailableRequestHeaderType))]
        [DataMember]
        public byte RequestHeaderTypeId
        {
            get { return _requestHeaderTypeId; }
            set { _requestHeaderTypeId = value; }
        }

        [CPMember(2, Max = 65535)]
        [DataMember]
        public string RequestValue
        {
            get { return _requestValue; }
            // The limit passed to SetMember depends on Version: 65535 for Version 0 or above 2,
            // and 255 for Version 1 or 2. Set Version before assigning RequestValue; with Version
            // 2 the limit is 255.
            set { ConfigParameter.SetMember(ref _requestValue, value, Version == 0 || Version > 2 ? 65535 : 255, "FeederAssociatedRequestHeaderFlyweight.RequestValue"); }
        }

        [CPMember(3, Max = 32)]
        [DataMember]
        public string HeaderName
        {
            get { return _headerName; }
            // Limit 32. The name passed is the Randomize key constant, not a property path.
            set { ConfigParameter.SetMember(ref _headerName, value, 32, RandomizeHeaderNameKey); }
        }

        [CPMember(4, Max = 255)]
        [DataMember]
        public string ChildHostPattern
        {
            get { return _childHostPattern; }
            // Limit 255, passed with the Randomize key for this field.
            set { ConfigParameter.SetMember(ref _childHostPattern, value, 255, RandomizeChildHostPatternKey); }

        }
		#endregion

		#region KEY
		/// <summary>
		/// Gets the key.
		/// </summary>
		public virtual object Key => _requestHeaderTypeId;

        #endregion

		#region SequentialListDictionary
        /// <summary>
        /// Gets the count sequential list dictionary.
        /// </summary>
        public int CountSequentialListDictionary => _sequentialListDictionary == null ? 0 : _sequentialListDictionary.Count;

        /// <summary>
        /// Gets the sequential list dictionary.
        /// </summary>
        internal SequentialListDictionary SequentialListDictionary => _sequentialListDictionary;
	    #endregion

		#region cTor
		/// <summary>
		/// Leaves every field at its default, so the type id is 0 and IsDataValid returns false
		/// until it is set.
		/// </summary>
		public FeederAssociatedRequestHeaderFlyweight() { }

        /// <summary>
        /// Copies from the data-layer entity. The type id goes straight to the field, and the other
        /// three go through setters whose limits depend on the Version current at that point.
        /// </summary>
        public FeederAssociatedRequestHeaderFlyweight(AssociatedRequestHeader data)
        {
            _requestHeaderTypeId = data.RequestHeaderTypeId;
            HeaderName = data.HeaderName;
            RequestValue = data.RequestValue;
            ChildHostPattern = data.ChildHostPattern;
        }

        /// <summary>
        /// The base constructor copies the base data, then fields are copied directly and skip the
        /// setter limits.
        /// </summary>
        public FeederAssociatedRequestHeaderFlyweight(FeederAssociatedRequestHeaderFlyweight copyFrom) : base(copyFrom)
        {
            _headerName = copyFrom._headerName;
            _requestHeaderTypeId = copyFrom._requestHeaderTypeId;
            _requestValue = copyFrom._requestValue;
            _childHostPattern = copyFrom._childHostPattern;
            // When the source has a sequential list dictionary, the clone gets a new
            // SequentialListDictionary built from it rather than the same reference.
            if (copyFrom._sequentialListDictionary != null)
            {
                _sequentialListDictionary = new SequentialListDictionary(copyFrom._sequentialListDictionary);
            }
        }

        /// <summary>
        /// Chains with no header name and no child-host pattern.
        /// </summary>
        public FeederAssociatedRequestHeaderFlyweight(AvailableRequestHeaderType requestType, string requestValue)
            : this(requestType, requestValue, null, null)
        {
        }

        /// <summary>
        /// Chains with no child-host pattern. The header name is kept only when requestType is
        /// Custom.
        /// </summary>
        public FeederAssociatedRequestHeaderFlyweight(AvailableRequestHeaderType requestType, string requestValue, string headerName)
            : this(requestType, requestValue, headerName, null)
        {
        }

        [SuppressMessage("Microsoft.Usage", "CA2214")]
        public FeederAssociatedRequestHeaderFlyweight(AvailableRequestHeaderType requestType, string requestValue, string headerName, string childHostPattern)
        {
            // The enum is narrowed to a byte, which is the form every serializer stores.
            _requestHeaderTypeId = (byte)requestType;
            RequestValue = requestValue;
            // headerName is dropped for any type other than Custom, so a fixed type always takes
            // its wire name from the static dictionary.
            if (requestType == AvailableRequestHeaderType.Custom) HeaderName = headerName;
            // Assigned to the field directly, so the 255 limit in the ChildHostPattern setter is
            // not applied here.
            _childHostPattern = childHostPattern;
        }
        #endregion

        #region Fields
        private byte _requestHeaderTypeId;
        private string _headerName;
        private string _requestValue;
        private string _childHostPattern;
        private SequentialListDictionary _sequentialListDictionary;
        #endregion

        #region Infrastructure
        /// <summary>
        /// Forwards to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Only the type id is checked. An empty value or a missing custom name still counts as
        /// valid.
        /// </summary>
        public bool IsDataValid()
        {
            return 0 < _requestHeaderTypeId;
        }
        #endregion

        #region Json
        /// <summary>
        /// Writes four entries under the short string keys. Version is not among them;
        /// WriteForSyntheticNodeTest writes the base data first.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);
            builder
                .AddEntry(JsonKeyChildHostPattern, _childHostPattern)
                .AddEntry(JsonKeyHeaderName, _headerName)
                .AddEntry(JsonKeyRequestHeaderTypeId, _requestHeaderTypeId)
                .AddEntry(JsonKeyRequestValue, _requestValue);
        }

        /// <summary>
        /// Same four fields as the string-keyed Write, under the byte keys.
        /// </summary>
        public void Write(IDictionary<byte, JsonObject> writer)
        {
            JsonSerializationByteBuilder builder = new JsonSerializationByteBuilder(writer);
            builder
                .AddEntry(ByteKeyChildHostPattern, _childHostPattern)
                .AddEntry(ByteKeyHeaderName, _headerName)
                .AddEntry(ByteKeyRequestHeaderTypeId, _requestHeaderTypeId)
                .AddEntry(ByteKeyRequestValue, _requestValue);
        }

        /// <summary>
        /// Assigns fields directly, so no setter limit is applied to values read back.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            JsonDeserializer deserializer = new JsonDeserializer(reader);
            _childHostPattern = deserializer.GetString(JsonKeyChildHostPattern);
            _headerName = deserializer.GetString(JsonKeyHeaderName);
            _requestHeaderTypeId = deserializer.GetByte(JsonKeyRequestHeaderTypeId);
            _requestValue = deserializer.GetString(JsonKeyRequestValue);
        }

        /// <summary>
        /// Mirror of the byte-keyed Write. It also assigns fields without setter limits.
        /// </summary>
        public void Read(IDictionary<byte, JsonObject> reader)
        {
            JsonByteDeserializer deserializer = new JsonByteDeserializer(reader);
            _childHostPattern = deserializer.GetString(ByteKeyChildHostPattern);
            _headerName = deserializer.GetString(ByteKeyHeaderName);
            _requestHeaderTypeId = deserializer.GetByte(ByteKeyRequestHeaderTypeId);
            _requestValue = deserializer.GetString(ByteKeyRequestValue);
        }
        #endregion

        #region Display

        [SuppressMessage("Microsoft.Globalization", "CA1303")]
        public override string ToString()
        {
            // A Custom header named "X-Test" with value "1" and pattern "a*" gives X-Test=1
            // (child-host-pattern="a*"). With no name, the enum name is used, such as
            // UserAgent=Mozilla/4.0.
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0}={1}{2}",
                _headerName ?? ((AvailableRequestHeaderType)_requestHeaderTypeId).ToString(),
                _requestValue,
                !string.IsNullOrEmpty(_childHostPattern) ? string.Format(CultureInfo.InvariantCulture, " (child-host-pattern=\"{0}\")", _childHostPattern) : string.Empty
                );
        }
        #endregion

        #region ICloneable

        /// <summary>
        /// Clones this object.
        /// </summary>
        public object Clone()
        {
            // Relies on the copy constructor, including the separate SequentialListDictionary it
            // builds.
            return new FeederAssociatedRequestHeaderFlyweight(this);
        }
        #endregion
        #region BinaryFormatter V1 (OBSOLETE: Use Write, Read)

        public override void Write(BinaryWriter writer)
        {
            // The end-of-record marker follows the fields, and Read expects it in the same place.
            WriteNoEndOfRecord(writer);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            // Reads the fields first, then consumes the marker that Write appended.
            ReadNoEndOfRecord(reader);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public virtual void WriteNoEndOfRecord(BinaryWriter writer)
        {
            // Base data is written first, so ReadNoEndOfRecord must call base.Read before anything
            // else.
            base.Write(writer);
            byte version = Version;
            if (version > 3)
            {
                // Versions 4 and up hand the whole record to JsonObject.WriteBson and return. The
                // code below is the layout for versions 1 to 3.
                JsonObject.WriteBson(this, writer, false, 4); return;
            }
            // The legacy layout, in order: type byte, request value, header name, then the
            // child-host pattern from version 2 on.
            writer.Write(_requestHeaderTypeId);
            if (version > 2)
            {
                // Version 3 writes the value with WriteVarString2, matching the 65535 limit the
                // setter uses for that version.
                BinaryFileUtility.WriteVarString2(writer, _requestValue);
            }
            else
            {
                // Versions 1 and 2 trim the instance's own _requestValue to 255 characters before
                // writing. A 300-character value is cut to its first 255 in this object as well.
                CheckRequestValueLength(version);
                BinaryFileUtility.WriteVarString1(writer, _requestValue);
            }
            BinaryFileUtility.WriteVarString1(writer, _headerName);
            if (version > 1)
            {
                BinaryFileUtility.WriteVarString1(writer, _childHostPattern);
            }
        }

        public virtual void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.Read(reader);
            // Version is taken only after base.Read(reader) runs, so the branch below follows what
            // the base data restored.
            byte version = Version;
            if (version > 3)
            {
                // Version 4 and up read the record back with JsonObject.ReadBson, matching the
                // Write branch.
                JsonObject.ReadBson(this, reader, false); return;
            }
            _requestHeaderTypeId = reader.ReadByte();
            if (version > 2)
            {
                // The wide string read matches the WriteVarString2 used for version 3.
                BinaryFileUtility.ReadVarString2(reader, ref _requestValue);
            }
            else
            {
                BinaryFileUtility.ReadVarString1(reader, ref _requestValue);
            }
            BinaryFileUtility.ReadVarString1(reader, ref _headerName);
            // Cleared first so that a version 1 record, which has no pattern field, does not keep
            // a previous value.
            _childHostPattern = null;
            if (version > 1)
            {
                BinaryFileUtility.ReadVarString1(reader, ref _childHostPattern);
            }
        }
        #endregion

        #region Synthentic Node
        /// <summary>
        /// Always uses the widest legacy layout and appends the end-of-record marker. versionTest
        /// is not consulted.
        /// </summary>
        public void WriteForSyntheticNodeTest(BinaryWriter writer, byte versionTest)
        {
            writer.Write(_requestHeaderTypeId);
            BinaryFileUtility.WriteVarString2(writer, _requestValue);
            BinaryFileUtility.WriteVarString1(writer, _headerName);
            BinaryFileUtility.WriteVarString1(writer, _childHostPattern);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }
        /// <summary>
        /// Reads the fields in the same order WriteForSyntheticNodeTest wrote them, including the
        /// final marker.
        /// </summary>
        public void ReadForSyntheticNodeTest(BinaryReader reader, byte versionTest)
        {
            _requestHeaderTypeId = reader.ReadByte();
            BinaryFileUtility.ReadVarString2(reader, ref _requestValue);
            BinaryFileUtility.ReadVarString1(reader, ref _headerName);
            BinaryFileUtility.ReadVarString1(reader, ref _childHostPattern);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }
        public void WriteForSyntheticNodeTest(IDictionary<string, JsonObject> writer)
        {
            // This writes the base data, then this instance's fields through this class's
            // string-keyed Write.
            base.Write(writer);
            Write(writer);
        }
        public void ReadForSyntheticNodeTest(IDictionary<string, JsonObject> reader, byte versionTest)
        {
            // Reads the base data, then this class's fields, matching the write order.
            base.Read(reader);
            Read(reader);
        }
        /// <summary>
        /// Unlike the string-keyed variant, the byte-keyed one writes no base data.
        /// </summary>
        public void WriteForSyntheticNodeTest(IDictionary<byte, JsonObject> writer)
        {
            Write(writer);
        }
        public void ReadForSyntheticNodeTest(IDictionary<byte, JsonObject> reader, byte versionTest)
        {
            Read(reader);
        }
        #endregion

        #region JSON Serialization V1 (OBSOLETE: Use JsonSerializationBuilder, JsonDeserializer)

        /// <summary>
        /// Builds a positional array: [version, type id, value, header name], plus the child-host
        /// pattern from version 2 on.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            List<JsonObject> objectList = new List<JsonObject>(JsonSize);
            byte version = Version;

            objectList.Add(new JsonObject(version));
            objectList.Add(new JsonObject(_requestHeaderTypeId));
            // For versions below 3 this trims _requestValue in place to 255 characters before it
            // is added.
            CheckRequestValueLength(version); // OBSOLETE CODE CONTROL
            objectList.Add(new JsonObject(_requestValue));
            objectList.Add(new JsonObject(_headerName));
            if (version > 1)
            {
                objectList.Add(new JsonObject(_childHostPattern));
            }
            writer = new JsonObject(objectList);
        }

        public void Read(JsonObject reader)
        {
            // Checks against the 4-entry minimum first, so the version entry can be read before
            // the full size is known.
            reader.ValidateArray(JsonSizeV1);
            var list = reader.ArrayObject;
            int index = 0;
            Version = (byte)list[index++].IntegerObject;
            byte version = Version;
            // Checks again with JsonSize, which now reflects the version just restored: 5 entries
            // for version 2 or 3, 4 for version 1.
            reader.ValidateArray(JsonSize);
            _requestHeaderTypeId = (byte)list[index++].IntegerObject;
            // Goes through the setters after Version is restored, so their length limits follow
            // the stored version.
            RequestValue = list[index++].StringObject;
            HeaderName = list[index++].StringObject;
            // Cleared so version 1 arrays, which have no fifth entry, leave no previous pattern
            // behind.
            _childHostPattern = null;
            if (version > 1)
            {
                ChildHostPattern = list[index++].StringObject;
            }
        }

        #endregion

        #region Header/Content/Footer

        /// <summary>
        /// Emits the header row, whose five column titles follow the cell order in
        /// GetMonitorContent.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer
                .Table()
                .Tr()
                .Th("Version")
                .Th("Request-Header-Type")
                .Th("Request-Value")
                .Th("Header-Name")
                .Th("Child-Host-Pattern")
                .TrEnd();

            return writer.ToString();
        }

        /// <summary>
        /// The pivoted view reuses the plain header unchanged.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            return GetMonitorHeader(format);
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            // One row per header, with cells in the same order as GetMonitorHeader.
            HtmlWriter writer = new HtmlWriter();
            writer
                .Tr()
                .Td(Version)
                .Td((AvailableRequestHeaderType)_requestHeaderTypeId)
                .Td(_requestValue)
                .Td(_headerName ?? "&nbsp;")
                .Td(_childHostPattern ?? "&nbsp;")
                .TrEnd();

            return writer.ToString();
        }

        /// <summary>
        /// The pivoted view reuses the plain content unchanged.
        /// </summary>
        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            return GetMonitorContent(format);
        }
        #endregion

        #region IComparable<T> and IEquatable<T>

        public int CompareTo(FeederAssociatedRequestHeaderFlyweight other)
        {
            // Sorts by child-host pattern first (ordinal, with null before any string), then type
            // id, then header name and value, both ignoring case.
            int result = string.Compare(_childHostPattern, other._childHostPattern, StringComparison.Ordinal);

            if (result == 0)
            {
                result = _requestHeaderTypeId.CompareTo(other._requestHeaderTypeId);
                if (result == 0)
                {
                    result = string.Compare(_headerName, other._headerName, StringComparison.OrdinalIgnoreCase);
                    if (result == 0)
                    {
                        result = string.Compare(_requestValue, other._requestValue, StringComparison.OrdinalIgnoreCase);
                    }
                }
            }

            return result;
        }

        public bool Equals(FeederAssociatedRequestHeaderFlyweight other)
        {
            // Equality compares case-sensitively, so CompareTo can return 0 for "User-Agent" and
            // "user-agent" while Equals returns false.
            bool isEqual =
                base.Equals(other) &&
                _requestHeaderTypeId.Equals(other._requestHeaderTypeId) &&
                string.Equals(_requestValue, other._requestValue) &&
                string.Equals(_headerName, other._headerName) &&
                string.Equals(_childHostPattern, other._childHostPattern);

            return isEqual;
        }
        #endregion
        #region Randomize

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version is drawn first because the setters used below take their length limits from
            // it.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _requestHeaderTypeId = RandomizeUtility.RandomByte(parameters, RandomizeRequestHeaderTypeId);
            // Name and pattern are cleared so values from an earlier state do not carry over. Only
            // the Custom branch and the final step set them again.
            _headerName = null;
            _childHostPattern = null;
            switch ((AvailableRequestHeaderType)_requestHeaderTypeId)
            {
                case AvailableRequestHeaderType.Accept:
                    RequestValue = RandomizeUtility.RandomString(parameters, RandomizeAccept);
                    break;
                case AvailableRequestHeaderType.AcceptCharset:
                    RequestValue = RandomizeUtility.RandomString(parameters, RandomizeAcceptCharSet);
                    break;
                case AvailableRequestHeaderType.AcceptEncoding:
                    RequestValue = RandomizeUtility.RandomString(parameters, RandomizeAcceptEncoding);
                    break;
                case AvailableRequestHeaderType.AcceptLanguage:
                    RequestValue = RandomizeUtility.RandomString(parameters, RandomizeAcceptLanguage);
                    break;
                case AvailableRequestHeaderType.CacheControl:
                    RequestValue = RandomizeUtility.RandomString(parameters, RandomizeCacheControl);
                    break;
                case AvailableRequestHeaderType.Connection:
                    RequestValue = RandomizeUtility.RandomString(parameters, RandomizeConnection);
                    break;
                case AvailableRequestHeaderType.Cookie:
                    RequestValue = RandomizeUtility.RandomString(parameters, RandomizeCookie);
                    break;
                case AvailableRequestHeaderType.Custom:
                    RequestValue = RandomizeUtility.RandomString(parameters, RandomizeCustom);
                    // A Custom header gets a name only when this draw is true; otherwise it has a
                    // value and no name.
                    bool hasHeaderName = RandomizeUtility.RandomBoolean(parameters, RandomizeHasHeaderName);
                    if (hasHeaderName) HeaderName = RandomizeUtility.RandomString(parameters, RandomizeHeaderName);
                    break;
                case AvailableRequestHeaderType.DnsOverride:
                    RequestValue = RandomizeUtility.RandomString(parameters, RandomizeDnsOverride);
                    break;
                case AvailableRequestHeaderType.DnsResolverOverride:
                    RequestValue = RandomizeUtility.RandomString(parameters, RandomizeDnsResolverOverride);
                    break;
                case AvailableRequestHeaderType.Host:
                    RequestValue = RandomizeUtility.RandomString(parameters, RandomizeHost);
                    break;
                case AvailableRequestHeaderType.RequestDelay:
                    // The drawn short is formatted in the invariant culture, so 20000 becomes
                    // "20000".
                    RequestValue = RandomizeUtility.RandomShort(parameters, RandomizeRequestDelay).ToString(CultureInfo.InvariantCulture);
                    break;
                case AvailableRequestHeaderType.RequestOverride:
                    RequestValue = RandomizeUtility.RandomString(parameters, RandomizeRequestOverride);
                    break;
                case AvailableRequestHeaderType.Pragma:
                    RequestValue = RandomizeUtility.RandomString(parameters, RandomizePragma);
                    break;
                case AvailableRequestHeaderType.Referrer:
                    RequestValue = RandomizeUtility.RandomString(parameters, RandomizeReferrer);
                    break;
                case AvailableRequestHeaderType.UserAgent:
                    RequestValue = RandomizeUtility.RandomString(parameters, RandomizeUserAgent);
                    break;
            }
            byte version = Version;
            // A pattern is added only from version 2 on, the first version whose formats carry it,
            // and only when a value was set.
            if (version > 1)
            {
                if (_requestValue != null)
                {
                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasChildHostPattern))
                        ChildHostPattern = RandomizeUtility.RandomString(parameters, RandomizeChildHostPattern);
                }
            }
        }
        #endregion

        #region GetString

        [SuppressMessage("Microsoft.Design", "CA1024")]
        public string GetHeaderString()
        {
            // Builds the header line from the stored value.
            return GetHeaderString(_requestValue);
        }

        [SuppressMessage("Microsoft.Design", "CA1024")]
        public string GetHeaderKeyString()
        {
            string headerKeyString;
            // Any type id in the static dictionary uses its fixed wire name. Custom, or any id not
            // listed, falls back to _headerName or "(NA)".
            if (!_dictionaryNonCustomRequestHeaderKeys.TryGetValue((AvailableRequestHeaderType)_requestHeaderTypeId, out headerKeyString))
            {
                headerKeyString = _headerName ?? "(NA)";
            }
            return headerKeyString;
        }

        [SuppressMessage("Microsoft.Design", "CA1024")]
        public string GetHeaderKeyWithChildHostPatternString()
        {
            string retVal;
            // A Host header with pattern "abc" gives "Host:abc"; with an empty or null pattern,
            // the key alone is returned.
            string key = GetHeaderKeyString();
            if (string.IsNullOrEmpty(_childHostPattern))
            {
                retVal = key;
            }
            else
            {
                retVal = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", key, _childHostPattern);
            }
            return retVal;
        }

        [SuppressMessage("Microsoft.Design", "CA1024")]
        public string GetHeaderString(string requestValue)
        {
            string result = null;
            // Returns null for a null or empty value. Otherwise it returns one header line ending
            // in CRLF, such as "User-Agent: Mozilla/4.0\r\n".
            if (!string.IsNullOrEmpty(requestValue))
            {
                result = string.Format(CultureInfo.InvariantCulture,
                                       "{0}: {1}\r\n", GetHeaderKeyString(), requestValue);
            }
            return result;
        }
        #endregion

        #region SequentialListDictionary

        public void InitializeSequentialListDictionary()
        {
            // Each call replaces any earlier dictionary with a new one. ComposeData receives the
            // current value and that dictionary, and its result is stored back through the
            // RequestValue setter.
            _sequentialListDictionary = new SequentialListDictionary();
            RequestValue = SyntheticNodeMacroUtility.ComposeData(_requestValue, DateTime.MinValue, null, 0, _sequentialListDictionary, true);
        }
        #endregion

        #region Helper Methods
        private void CheckRequestValueLength(byte version)
        {
            // Only versions 1 and 2, and 0 if passed, trim. From version 3 the wider string
            // encoding carries the full value.
            if (version < 3)
            {
                if (!string.IsNullOrEmpty(_requestValue) && _requestValue.Length > 255)
                    _requestValue = _requestValue.Substring(0, 255);
            }
        }

        #endregion
    }
}
