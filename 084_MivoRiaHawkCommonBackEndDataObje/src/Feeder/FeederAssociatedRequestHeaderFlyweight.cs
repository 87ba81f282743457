/*
 * Holds one request header for a feeder: a header type id, its value, an optional custom header
 * name and an optional child host pattern. It can be built from the entity object, another
 * flyweight or a type and value, and can be read and written as versioned binary, string- or
 * byte-keyed JSON dictionaries and a positional JSON array. Version drives each format and the
 * RequestValue length limit, so Version must be set before the fields are read or assigned.
 * Randomize fills it for tests, the header-string methods render "Key: value" lines, and the
 * monitor methods render HTML table rows.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using static MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeMacroUtility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// This is a flyweight data object generated from <see cref="MivoRia.Hawk.Common.DataObjectsEF.AssociatedRequestHeader"/>.
	/// </summary>
	[CPDataContract((ushort)FeederAssociatedRequestHeaderFlyweight.CurrentVersionValue)]
	[DataContract]
	public class FeederAssociatedRequestHeaderFlyweight : BaseVersionedData, IBinaryReaderWriterNoEndOfRecord, ICloneable, IComparable<FeederAssociatedRequestHeaderFlyweight>, IDataValidator, IEquatable<FeederAssociatedRequestHeaderFlyweight>, IJsonReaderWriter, IFeederSyntheticNodeTestDictionaryReaderWriter, IFeederSyntheticNodeTestByteDictionaryReaderWriter, IKey, IRandomize, IMonitorHeaderContentFooterPivoted, IMonitorHeaderPivoted, IMonitorContentPivoted
	{
		#region Public Constants

		/// <summary>
		/// The latest current version.
		/// </summary>
		public const byte CurrentVersionValue = 4;

		/// <summary>
		/// This is the actual classname.
		/// </summary>
		public const string ClassName = "FeederAssociatedRequestHeaderFlyweight";

		/// <summary>
		/// String for Randomization of the Version field.
		/// </summary>
		public const string RandomizeVersionKey = ClassName + ".Version";

		/// <summary>
		/// String for Randomization of the Accept field.
		/// </summary>
		public const string RandomizeAcceptKey = ClassName + ".Accept";

		/// <summary>
		/// String for Randomization of the Accept-Char-Set field.
		/// </summary>
		public const string RandomizeAcceptCharSetKey = ClassName + ".AcceptCharSet";

		/// <summary>
		/// String for Randomization of the Accept-Encoding field.
		/// </summary>
		public const string RandomizeAcceptEncodingKey = ClassName + ".AcceptEncoding";

		/// <summary>
		/// String for Randomization of the Accept-Language field.
		/// </summary>
		public const string RandomizeAcceptLanguageKey = ClassName + ".AcceptLanguage";

		/// <summary>
		/// String for Randomization of the Cache-Control field.
		/// </summary>
		public const string RandomizeCacheControlKey = ClassName + ".CacheControl";

		/// <summary>
		/// String for Randomization of the Connection field.
		/// </summary>
		public const string RandomizeConnectionKey = ClassName + ".Connection";

		/// <summary>
		/// String for Randomization of the Cookie field.
		/// </summary>
		public const string RandomizeCookieKey = ClassName + ".Cookie";

		/// <summary>
		/// String for Randomization of the Custom field.
		/// </summary>
		public const string RandomizeCustomKey = ClassName + ".Custom";

		/// <summary>
		/// String for Randomization of the DnsOverride field.
		/// </summary>
		public const string RandomizeDnsOverrideKey = ClassName + ".DnsOverride";

		/// <summary>
		/// String for Randomization of the DnsResolverOverride field.
		/// </summary>
		public const string RandomizeDnsResolverOverrideKey = ClassName + ".DnsResolverOverride";

		/// <summary>
		/// String for Randomization of the Host field.
		/// </summary>
		public const string RandomizeHostKey = ClassName + ".Host";

		/// <summary>
		/// String for Randomization of the HasHeaderName field.
		/// </summary>
		public const string RandomizeHasHeaderNameKey = ClassName + ".HasHeaderName";

		/// <summary>
		/// String for Randomization of the HeaderName field.
		/// </summary>
		public const string RandomizeHeaderNameKey = ClassName + ".HeaderName";

		/// <summary>
		/// String for Randomization of the Pragma field.
		/// </summary>
		public const string RandomizePragmaKey = ClassName + ".Pragma";

		/// <summary>
		/// String for Randomization of the Referrer field.
		/// </summary>
		public const string RandomizeReferrerKey = ClassName + ".Referer";

		/// <summary>
		/// String for Randomization of the RequestHeaderTypeId field.
		/// </summary>
		public const string RandomizeRequestHeaderTypeIdKey = ClassName + ".RequestHeaderTypeId";

		/// <summary>
		/// String for Randomization of the RequestDelay field.
		/// </summary>
		public const string RandomizeRequestDelayKey = ClassName + ".RequestDelay";

		/// <summary>
		/// String for Randomization of the RequestOverride field.
		/// </summary>
		public const string RandomizeRequestOverrideKey = ClassName + ".RequestOverride";

		/// <summary>
		/// String for Randomization of the UserAgent field.
		/// </summary>
		public const string RandomizeUserAgentKey = ClassName + ".UserAgent";

		/// <summary>
		/// String for Randomization of the HasChildHostPattern field.
		/// </summary>
		public const string RandomizeHasChildHostPatternKey = ClassName + ".HasChildHostPattern";

		/// <summary>
		/// String for Randomization of the ChildHostPattern field.
		/// </summary>
		public const string RandomizeChildHostPatternKey = ClassName + ".ChildHostPattern";
		#endregion

		#region Json Size
		/// <summary>
		/// Array lengths for Write(out JsonObject) and Read(JsonObject). Version 1 has four
		/// elements (version, type id, value, header name), and version 2 and later add the child
		/// host pattern as a fifth.
		/// </summary>
		private const int JsonSizeV1 = 4;
		private const int JsonSizeV2 = 5;
		private const int JsonSizeV3 = 5;
		#endregion

		#region Private Static Fields

		/// <summary>
		/// Carries CurrentVersionValue, so a randomized object gets the current version unless the
		/// caller's parameters say otherwise; GetVersionParameters finds it through
		/// RandomizeVersionKey.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

		/// <summary>
		/// Candidate values used by Randomize when the type id comes out as Accept; each Randomize*
		/// parameter below serves the matching case of the switch in Randomize.
		/// </summary>
		private static readonly RandomizeParameter RandomizeAccept = new RandomizeParameter(RandomizeAcceptKey, "*/*", "text/html", "text/plain", "image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, application/x-shockwave-flash, application/x-silverlight, application/x-ms-application, application/x-ms-xbap, application/vnd.ms-xpsdocument, application/xaml+xml, application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, */*");
		/// <summary>
		/// The null candidate lets a randomized RequestValue be null, and a null value also skips
		/// the child host pattern step at the end of Randomize.
		/// </summary>
		private static readonly RandomizeParameter RandomizeAcceptCharSet = new RandomizeParameter(RandomizeAcceptCharSetKey, null, "iso-8859-5, unicode-1-1");
		private static readonly RandomizeParameter RandomizeAcceptEncoding = new RandomizeParameter(RandomizeAcceptEncodingKey, "*", "gzip", "gzip, deflate", "deflate", "compress");
		private static readonly RandomizeParameter RandomizeAcceptLanguage = new RandomizeParameter(RandomizeAcceptLanguageKey, "en-us", "en-gb", "es, en-us");
		private static readonly RandomizeParameter RandomizeCacheControl = new RandomizeParameter(RandomizeCacheControlKey, null, "no-cache", "no-store", "only-if-cached", "max-age=3600", "max-stale=86400", "min-fresh=7200", "private, community=\"UCI\"");
		private static readonly RandomizeParameter RandomizeConnection = new RandomizeParameter(RandomizeConnectionKey, "Keep-Alive", "close");
		private static readonly RandomizeParameter RandomizeCookie = new RandomizeParameter(RandomizeCookieKey, null, null, "id=12345", "user=John Doe");
		private static readonly RandomizeParameter RandomizeCustom = new EnglishStringRandomizeParameter(RandomizeCustomKey, RandomizeStringCase.LowerFollowedByUpper, 8, 1024);
		private static readonly RandomizeParameter RandomizeDnsOverride = new EnglishStringRandomizeParameter(RandomizeDnsOverrideKey, RandomizeStringCase.Lower, 8, 32);
		private static readonly RandomizeParameter RandomizeDnsResolverOverride = new RandomizeParameter(RandomizeDnsResolverOverrideKey, null, "8.8.8.8", "208.67.222.222", "208.67.220.220", "68.105.28.12", "68.105.29.12", "68.105.28.11"); //https://en.wikipedia.org/wiki/Public_recursive_name_server
		private static readonly RandomizeParameter RandomizeHasHeaderName = new RandomizeParameter(RandomizeHasHeaderNameKey, 1);
		private static readonly RandomizeParameter RandomizeHeaderName = new EnglishStringRandomizeParameter(RandomizeHeaderNameKey, RandomizeStringCase.Uppercase, 8, 32);
		private static readonly RandomizeParameter RandomizeHost = new EnglishStringRandomizeParameter(RandomizeHostKey, RandomizeStringCase.Uppercase, 8, 32);
		private static readonly RandomizeParameter RandomizePragma = new RandomizeParameter(RandomizePragmaKey, null, "no-cache");
		private static readonly RandomizeParameter RandomizeReferrer = new RandomizeParameter(RandomizeReferrerKey, null, null, "http://www.google.com", "http://www.facebook.com");
		/// <summary>
		/// Bounds the randomized type id using the byte values of UserAgent and Host; any type the
		/// switch does not handle keeps the previous RequestValue.
		/// </summary>
		private static readonly RandomizeParameter RandomizeRequestHeaderTypeId = new RandomizeParameter(RandomizeRequestHeaderTypeIdKey, (byte)AvailableRequestHeaderType.UserAgent, (byte)AvailableRequestHeaderType.Host);
		/// <summary>
		/// Used through RandomShort and then formatted with the invariant culture, so RequestDelay
		/// values are plain digit strings.
		/// </summary>
		private static readonly RandomizeParameter RandomizeRequestDelay = new RandomizeParameter(RandomizeRequestDelayKey, 1, 20000);
		private static readonly RandomizeParameter RandomizeRequestOverride = new EnglishStringRandomizeParameter(RandomizeRequestOverrideKey, RandomizeStringCase.Uppercase, 8, 32);
		internal static readonly RandomizeParameter RandomizeUserAgent = new RandomizeParameter(RandomizeUserAgentKey, "Mozilla/4.0", "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1; .NET CLR 1.1.4322; .NET CLR 2.0.50727; MS-RTC LM 8; .NET CLR 3.0.04506.648; .NET CLR 3.5.21022; InfoPath.2; .NET CLR 3.0.4506.2152; .NET CLR 3.5.30729)");
		private static readonly RandomizeParameter RandomizeHasChildHostPattern = new RandomizeParameter(RandomizeHasChildHostPatternKey, 0, 0, 0, 0, 1);
		private static readonly RandomizeParameter RandomizeChildHostPattern = new EnglishStringRandomizeParameter(RandomizeChildHostPatternKey, RandomizeStringCase.Lower, 8, 16);
		#endregion

		#region Private Static Maps
		/// <summary>
		/// Wire names for the built-in header types. Custom has no entry, so GetHeaderKeyString
		/// uses HeaderName for it; note that Referrer maps to the spelling "Referer".
		/// </summary>
		private static readonly Dictionary<AvailableRequestHeaderType, string> _dictionaryNonCustomRequestHeaderKeys = new Dictionary<AvailableRequestHeaderType, string>(41)
			{
				{AvailableRequestHeaderType.Accept, "Accept"},
				{AvailableRequestHeaderType.AcceptCharSet, "Accept-Charset"},
				{AvailableRequestHeaderType.AcceptEncoding, "Accept-Encoding"},
				{AvailableRequestHeaderType.AcceptLanguage, "Accept-Language"},
				{AvailableRequestHeaderType.CacheControl, "Cache-Control"},
				{AvailableRequestHeaderType.Connection, "Connection"},
				{AvailableRequestHeaderType.Cookie, "Cookie"},
				{AvailableRequestHeaderType.DnsOverride, "Dns-Override"},
				{AvailableRequestHeaderType.DnsResolverOverride, "Dns-Resolver-Override"},
				{AvailableRequestHeaderType.Host, "Host"},
				{AvailableRequestHeaderType.Pragma, "Pragma"},
				{AvailableRequestHeaderType.Referrer, "Referer"},
				{AvailableRequestHeaderType.RequestBlock, "Request-Block"},
				{AvailableRequestHeaderType.RequestDelay, "Request-Delay"},
				{AvailableRequestHeaderType.RequestOverride, "Request-Override"},
				{AvailableRequestHeaderType.UserAgent, "User-Agent"},
			};
		#endregion

		#region Serialization Keys
		/// <summary>
		/// Keys for the string-keyed dictionary form; each one pairs with a byte key below, and
		/// changing either breaks data already written.
		/// </summary>
		private const string JsonKeyRequestHeaderTypeId = "I";
		private const string JsonKeyRequestValue = "RV";
		private const string JsonKeyHeaderName = "HN";
		private const string JsonKeyChildHostPattern = "CHP";

		private const byte ByteKeyRequestHeaderTypeId = 1;
		private const byte ByteKeyRequestValue = 2;
		private const byte ByteKeyHeaderName = 3;
		private const byte ByteKeyChildHostPattern = 4;
		#endregion

		#region Private Fields
		/// <summary>
		/// Holds an AvailableRequestHeaderType as a byte; 0 means unset, which IsDataValid rejects
		/// and the dictionary readers use as their fallback.
		/// </summary>
		private byte _requestHeaderTypeId;
		private string _headerName;
		private string _requestValue;
		private string _childHostPattern;
		#endregion

		/// <summary>
		/// Created only by InitializeSequentialListDictionary and duplicated by the copy
		/// constructor. It is not serialized and is not part of Equals or CompareTo.
		/// </summary>
		private SequentialListDictionary _sequentialListDictionary;

		#region Public Properties
		/// <summary>
		/// Optional fully qualified hostname or perl-compatible regex pattern. 
		/// </summary>
		[CPMember(4, Max = 255)]
		[DataMember]
		public string ChildHostPattern { get { return (_childHostPattern); } set { ConfigParameter.SetMember(ref _childHostPattern, value, 255, RandomizeChildHostPatternKey); } }

		/// <summary>
		/// Optional header name, used for custom headers.
		/// </summary>
		[CPMember(3, Max = 32)]
		[DataMember]
		public string HeaderName { get { return (_headerName); } set { ConfigParameter.SetMember(ref _headerName, value, 32, RandomizeHeaderNameKey); } }

		/// <summary>
		/// Request header type, see <see cref="AvailableRequestHeaderType"/>.
		/// </summary>
		[CPMember(1, TypeOverride = typeof(AvailableRequestHeaderType))]
		[DataMember]
		public byte RequestHeaderTypeId { get { return (_requestHeaderTypeId); } set { _requestHeaderTypeId = value; } }

		/// <summary>
		/// The limit depends on the version at the time of assignment: versions 1 and 2 get 255 and
		/// version 0 or above 2 gets 65535. For example, a 300-character value is checked against
		/// 255 when Version is 2 and against 65535 when it is 4.
		/// </summary>
		[CPMember(2, Max = 65535)]
		[DataMember]
		public string RequestValue { get { return (_requestValue); } set { byte version = Version; ConfigParameter.SetMember(ref _requestValue, value, version != 0 && version <= 2 ? 255 : 65535, "FeederAssociatedRequestHeaderFlyweight.RequestValue"); } } 
		#endregion

		#region Public Overridden/Overloaded Properties
		/// <summary>
		/// Optimal size of this dictionary.
		/// </summary>
		public override int DictionaryCapacity
		{
			// Fixed capacity hint for the dictionary this object is written into.
			get { return (11); }
		}

		/// <summary>
		/// Size of the JSON Array that this object generates if serialized.
		/// </summary>
		public virtual int JsonSize
		{
			get
			{
				byte version = Version;
				// Example: version 1 gives JsonSizeV1 (4), version 2 gives JsonSizeV2 (5) and
				// versions 3 and 4 give JsonSizeV3 (5).
				int jsonSize = version > 2
					                   ? JsonSizeV3
					                   : (version > 1
						                      ? JsonSizeV2
						                      : JsonSizeV1);
				return (jsonSize);
			}
		}
		#endregion

		#region IVersioned Members

		/// <summary>
		/// The current version of this class.
		/// </summary>
		public override byte CurrentVersion
		{
			get { return (CurrentVersionValue); }
		}
		#endregion

		#region IKey Members

		/// <summary>
		/// Key value.
		/// </summary>
		public virtual object Key
		{
			// The key is only the type id, so two headers of the same type with different child
			// host patterns share a key.
			get { return (_requestHeaderTypeId); }
		}
		#endregion

		/// <summary>
		/// Reports 0 until InitializeSequentialListDictionary has run.
		/// </summary>
		public int CountSequentialListDictionary
		{
			get
			{
				return _sequentialListDictionary != null ? _sequentialListDictionary.Count : 0;
			}
		}

		internal SequentialListDictionary SequentialListDictionary
		{
			get
			{
				return _sequentialListDictionary;
			}
		}

		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		public FeederAssociatedRequestHeaderFlyweight()
		{
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="data">EntityObject used to construct the flyweight.</param>
		public FeederAssociatedRequestHeaderFlyweight(AssociatedRequestHeader data)
		{
			// The type id is copied directly and the strings go through their setters, so the
			// length limits for the current Version apply to them.
			_requestHeaderTypeId = data.RequestHeaderTypeId;
			HeaderName = data.HeaderName;
			RequestValue = data.RequestValue;
			ChildHostPattern = data.ChildHostPattern;
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="copyFrom">Object from which data will be copied.</param>
		public FeederAssociatedRequestHeaderFlyweight(FeederAssociatedRequestHeaderFlyweight copyFrom) : base(copyFrom)
		{
			// Fields are copied directly, bypassing the setters, so no length limits are
			// re-applied; the sequential list dictionary is rebuilt as a new instance rather than
			// shared.
			_headerName = copyFrom._headerName;
			_requestHeaderTypeId = copyFrom._requestHeaderTypeId;
			_requestValue = copyFrom._requestValue;
			_childHostPattern = copyFrom._childHostPattern;
			if (copyFrom._sequentialListDictionary != null)
				_sequentialListDictionary = new SequentialListDictionary(copyFrom._sequentialListDictionary);
		}

		/// <summary>
		/// Constructor attempting to make the most use of what is available. This is useful for simple tests where just a request header and value is required.
		/// </summary>
		public FeederAssociatedRequestHeaderFlyweight(AvailableRequestHeaderType requestType, string requestValue) : this(requestType, requestValue, null, null)
		{
		}

		/// <summary>
		/// Constructor attempting to make the most use of what is available. This is useful for simple tests where just a request header and value is required.
		/// </summary>
		/// <remarks>
		/// This constructor appropriately sets <see cref="HeaderName"/> which is sometimes required in certain circumstances.
		/// </remarks>
		public FeederAssociatedRequestHeaderFlyweight(AvailableRequestHeaderType requestType, string requestValue, string headerName) : this(requestType, requestValue, headerName, null)
		{
		}

		/// <summary>
		/// Constructor attempting to make the most use of what is available. This is useful for simple tests where just a request header and value is required.
		/// </summary>
		public FeederAssociatedRequestHeaderFlyweight(AvailableRequestHeaderType requestType, string requestValue, string headerName, string childHostPattern)
		{
			// HeaderName is kept only for Custom and ignored for other types; the child host
			// pattern is stored directly without the 255 limit.
			_requestHeaderTypeId = (byte)requestType;
			RequestValue = requestValue;
			if (requestType == AvailableRequestHeaderType.Custom)
				HeaderName = headerName;
			_childHostPattern = childHostPattern;
		}
		#endregion Constructors

		#region Public Static methods
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// Delegates to RandomizeUtility with this class's current version and version key.
			return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
		}
		#endregion

		#region Public methods
		public bool IsDataValid()
		{
			// Only the type id is checked: any nonzero byte passes, whatever the strings hold.
			return (0 < _requestHeaderTypeId);
		}

		/// <summary>
		/// Writes the four fields under short string keys, passing null or 0 as the default for
		/// each entry; the 0 for the type id matches the fallback Read uses. Version is not written
		/// here.
		/// </summary>
		public override void Write(IDictionary<string, JsonObject> writer)
		{
			JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);
			builder.
				AddEntry(JsonKeyChildHostPattern, _childHostPattern, null).
				AddEntry(JsonKeyHeaderName, _headerName, null).
				AddEntry(JsonKeyRequestHeaderTypeId, _requestHeaderTypeId, 0).
				AddEntry(JsonKeyRequestValue, _requestValue, null);
		}

		/// <summary>
		/// Same as the string-keyed Write but with byte keys, for the more compact dictionary form.
		/// </summary>
		public void Write(IDictionary<byte, JsonObject> writer)
		{
			JsonSerializationByteBuilder builder = new JsonSerializationByteBuilder(writer);
			builder
				.AddEntry(ByteKeyChildHostPattern, _childHostPattern, null)
				.AddEntry(ByteKeyHeaderName, _headerName, null)
				.AddEntry(ByteKeyRequestHeaderTypeId, _requestHeaderTypeId, 0)
				.AddEntry(ByteKeyRequestValue, _requestValue, null);
		}

		/// <summary>
		/// Assigns the fields directly, so no length limits run and Version is left as it was; an
		/// absent type id reads as 0.
		/// </summary>
		public override void Read(IDictionary<string, JsonObject> reader)
		{
			JsonDeserializer deserializer = new JsonDeserializer(reader);
			_childHostPattern = deserializer.GetString(JsonKeyChildHostPattern);
			_headerName = deserializer.GetString(JsonKeyHeaderName);
			_requestHeaderTypeId = deserializer.GetByte(JsonKeyRequestHeaderTypeId, 0);
			_requestValue = deserializer.GetString(JsonKeyRequestValue);
		}

		/// <summary>
		/// Byte-keyed mirror of the string-keyed Read.
		/// </summary>
		public void Read(IDictionary<byte, JsonObject> reader)
		{
			JsonByteDeserializer deserializer = new JsonByteDeserializer(reader);
			_childHostPattern = deserializer.GetString(ByteKeyChildHostPattern);
			_headerName = deserializer.GetString(ByteKeyHeaderName);
			_requestHeaderTypeId = deserializer.GetByte(ByteKeyRequestHeaderTypeId, 0);
			_requestValue = deserializer.GetString(ByteKeyRequestValue);
		}

		public override string ToString()
		{
			return
				string.Format(CultureInfo.InvariantCulture, "{0}={1}{2}",
					_headerName == null ? ((AvailableRequestHeaderType)_requestHeaderTypeId).ToString() : _headerName,
					_requestValue,
                    (!String.IsNullOrEmpty(_childHostPattern) ? string.Format(CultureInfo.InvariantCulture, " (child-host-pattern=\"{0}\")", _childHostPattern) : String.Empty));
		}

		public object Clone()
		{
			// Goes through the copy constructor, so the clone has its own sequential list
			// dictionary.
			return new FeederAssociatedRequestHeaderFlyweight(this);
		}
		#endregion

		#region IBinaryReaderWriterNoEndOfRecord Members

		public override void Write(BinaryWriter writer)
		{
			// A full record is the body followed by an end-of-record marker; the NoEndOfRecord
			// methods let callers that embed this object place the marker themselves.
			WriteNoEndOfRecord(writer);
			writer.WriteEndOfRecord();
		}

		public override void Read(BinaryReader reader)
		{
			ReadNoEndOfRecord(reader);
			reader.ReadEndOfRecord();
		}

		public virtual void WriteNoEndOfRecord(BinaryWriter writer)
		{
			// Base data is written first and read back first, which lets the reader know the
			// version before it chooses a layout.
			base.Write(writer);
			byte version = Version;
			// Version 4 and above stores the object as BSON through JsonObject; versions 1 to 3
			// use the positional layout below.
			if (version > 3)
			{
				JsonObject.WriteBson(this, writer, false, 4);
			}
			else
			{
				writer.Write(_requestHeaderTypeId);
				if (version > 2)
				{
					// Version 3 uses the longer string form, which matches the 65535 limit for
					// RequestValue.
					writer.WriteVarString2(_requestValue);
				}
				else
				{
					// For versions below 3 this cuts _requestValue on the object itself to 255
					// characters before the shorter string form is written.
					CheckRequestValueLength(version);
					writer.WriteVarString1(_requestValue);
				}
				writer.WriteVarString1(_headerName);
				if (version > 1)
				{
					// The child host pattern exists in the binary layout only from version 2.
					writer.WriteVarString1(_childHostPattern);
				}
			}
		}

		/// <summary>
		/// Must read in exactly the order WriteNoEndOfRecord writes. Version comes from base.Read
		/// and selects the layout.
		/// </summary>
		public virtual void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.Read(reader);
			byte version = Version;

			if (version > 3)
			{
				JsonObject.ReadBson(this, reader, false);
			}
			else
			{
				_requestHeaderTypeId = reader.ReadByte();
				if (version > 2)
					reader.ReadVarString2(ref _requestValue);
				else
					reader.ReadVarString1(ref _requestValue);
				reader.ReadVarString1(ref _headerName);
				// Cleared first so that a version 1 record does not leave a pattern from earlier
				// state.
				_childHostPattern = null;
				if (version > 1)
				{
					reader.ReadVarString1(ref _childHostPattern);
				}
			}
		}

		/// <summary>
		/// Fixed layout for synthetic node tests: no base data, the longer string form for the
		/// value, every field always present and an end-of-record marker; versionTest does not
		/// change the layout.
		/// </summary>
		public void WriteForSyntheticNodeTest(BinaryWriter writer, byte versionTest)
		{
			writer.Write(_requestHeaderTypeId);
			writer.WriteVarString2(_requestValue);
			writer.WriteVarString1(_headerName);
			writer.WriteVarString1(_childHostPattern);
			writer.WriteEndOfRecord();
		}

		public void ReadForSyntheticNodeTest(BinaryReader reader, byte versionTest)
		{
			// Mirror of WriteForSyntheticNodeTest, so the field order must stay identical.
			_requestHeaderTypeId = reader.ReadByte();
			reader.ReadVarString2(ref _requestValue);
			reader.ReadVarString1(ref _headerName);
			reader.ReadVarString1(ref _childHostPattern);
			reader.ReadEndOfRecord();
		}

		public void WriteForSyntheticNodeTest(IDictionary<string, JsonObject> writer)
		{
			// Dictionary test forms simply reuse the normal dictionary Write; the version argument
			// on the read side is ignored.
			Write(writer);
		}

		public void ReadForSyntheticNodeTest(IDictionary<string, JsonObject> reader, byte versionTest)
		{
			Read(reader);
		}

		public void WriteForSyntheticNodeTest(IDictionary<byte, JsonObject> writer)
		{
			Write(writer);
		}

		public void ReadForSyntheticNodeTest(IDictionary<byte, JsonObject> reader, byte versionTest)
		{
			Read(reader);
		}

		#endregion

		#region IJsonReaderWriter Members

		/// <summary>
		/// Writes member data into a JsonObject.
		/// </summary>
		/// <param name="writer">JsonObject to write to.</param>
		public void Write(out JsonObject writer)
		{
			// Positional array: version, type id, value, header name, and the pattern only when
			// the version is above 1. Readers rely on these positions.
			List<JsonObject> jsonList = new List<JsonObject>(JsonSize);
			byte version = Version;
			jsonList.Add(new JsonObject(version));
			jsonList.Add(new JsonObject(_requestHeaderTypeId));
			// Versions below 3 have _requestValue cut to 255 characters before it is placed in the
			// array, matching the binary layout.
			CheckRequestValueLength(version);
			jsonList.Add(new JsonObject(_requestValue));
			jsonList.Add(new JsonObject(_headerName));

			if (version > 1)
			{
				jsonList.Add(new JsonObject(_childHostPattern));
			}

			writer = new JsonObject(jsonList);
		}

		/// <summary>
		/// Reads member data from a JsonObject.
		/// </summary>
		/// <param name="reader"></param>
		public void Read(JsonObject reader)
		{
			// Checks first against the smallest size so the version element can be read safely,
			// then checks again against JsonSize for that version.
			reader.ValidateArray(JsonSizeV1);

			IList<JsonObject> jsonList = reader.ArrayObject;
			int jsonListIdx = 0;

			// Version is set before the strings so that the RequestValue setter applies the limit
			// for the version just read.
			Version = (byte)jsonList[jsonListIdx++].IntegerObject;
			byte version = Version;
			reader.ValidateArray(JsonSize);

			_requestHeaderTypeId = (byte)jsonList[jsonListIdx++].IntegerObject;
			RequestValue = jsonList[jsonListIdx++].StringObject;
			HeaderName = jsonList[jsonListIdx++].StringObject;
			// A version 1 array has no fifth element, so the pattern is cleared instead of keeping
			// the old value.
			_childHostPattern = null;
			if (version > 1)
			{
				ChildHostPattern = jsonList[jsonListIdx++].StringObject;
			}
		}
		#endregion

		#region IMonitorHeaderContentFooterPivoted Members

		public override string GetMonitorHeader(MonitorFormat format)
		{
			HtmlWriter htmlWriter = new HtmlWriter();
			// Column order must match the cells GetMonitorContent writes.
			htmlWriter
				.Table()
				.Tr()
				.Th("Version")
				.Th("Request-Header-Type")
				.Th("Request-Value")
				.Th("Header-Name")
				.Th("Child-Host-Pattern")
				.TrEnd();
			return (htmlWriter.ToString());
		}

		/// <summary>
		/// Gets Monitor data header values as a pivoted table.
		/// </summary>
		/// <param name="format">Format to write.</param>
		/// <returns>Formatted string.</returns>
		public string GetMonitorHeaderPivoted(MonitorFormat format)
		{
			return GetMonitorHeader(format);
		}

		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter htmlWriter = new HtmlWriter();
			htmlWriter
				.Tr()
				.Td(Version)
				.Td((AvailableRequestHeaderType)_requestHeaderTypeId)
				.Td(_requestValue)
				.Td(_headerName ?? "&nbsp;")
				.Td(_childHostPattern ?? "&nbsp;")
				.TrEnd();
			return (htmlWriter.ToString());
		}

		/// <summary>
		/// Gets Monitor data content values as a pivoted table.
		/// </summary>
		/// <param name="format">Format to write.</param>
		/// <returns>Formatted string.</returns>
		public string GetMonitorContentPivoted(MonitorFormat format)
		{
			return GetMonitorContent(format);
		}
		#endregion

		#region IComparable<FeederAssociatedRequestHeaderFlyweight> Members

		public int CompareTo(FeederAssociatedRequestHeaderFlyweight other)
		{
			// Orders by child host pattern (ordinal, case-sensitive), then type id, then header
			// name and value (both case-insensitive). Because Equals is case-sensitive, "gzip" and
			// "GZIP" compare as 0 but are not equal.
			int n = string.Compare(_childHostPattern, other._childHostPattern, StringComparison.Ordinal);
			if (n == 0)
			{
				n = _requestHeaderTypeId.CompareTo(other._requestHeaderTypeId);
				if (n == 0)
				{
					n = string.Compare(_headerName, other._headerName, StringComparison.OrdinalIgnoreCase);
					if (n == 0)
						n = string.Compare(_requestValue, other._requestValue, StringComparison.OrdinalIgnoreCase);
				}
			}
			return (n);
		}
		#endregion

		#region IEquatable<FeederAssociatedRequestHeaderFlyweight> Members

		public bool Equals(FeederAssociatedRequestHeaderFlyweight other)
		{
			// Includes base equality, so two objects with the same fields but different base data
			// such as Version are not equal; the sequential list dictionary is not compared.
			bool b = base.Equals(other) &&
				_requestHeaderTypeId.Equals(other._requestHeaderTypeId) &&
				string.Equals(_requestValue, other._requestValue) &&
				string.Equals(_headerName, other._headerName) &&
				string.Equals(_childHostPattern, other._childHostPattern);
			return (b);
		}
		#endregion

		#region IRandomize Members
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Version is chosen first because the RequestValue setter and the child host pattern
			// check both depend on it.
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			_requestHeaderTypeId = RandomizeUtility.RandomByte(parameters, RandomizeRequestHeaderTypeId);
			// Header name and pattern are reset, but _requestValue is not, so a type with no case
			// here or RequestBlock keeps the previous value.
			_headerName = null;
			_childHostPattern = null;

			switch ((AvailableRequestHeaderType)_requestHeaderTypeId)
			{
				#region case
				case AvailableRequestHeaderType.Accept:
					{
						RequestValue = RandomizeUtility.RandomString(parameters, RandomizeAccept);
						break;
					}

				case AvailableRequestHeaderType.AcceptCharSet:
					{
						RequestValue = RandomizeUtility.RandomString(parameters, RandomizeAcceptCharSet);
						break;
					}

				case AvailableRequestHeaderType.AcceptEncoding:
					{
						RequestValue = RandomizeUtility.RandomString(parameters, RandomizeAcceptEncoding);
						break;
					}

				case AvailableRequestHeaderType.AcceptLanguage:
					{
						RequestValue = RandomizeUtility.RandomString(parameters, RandomizeAcceptLanguage);
						break;
					}

				case AvailableRequestHeaderType.CacheControl:
					{
						RequestValue = RandomizeUtility.RandomString(parameters, RandomizeCacheControl);
						break;
					}

				case AvailableRequestHeaderType.Connection:
					{
						RequestValue = RandomizeUtility.RandomString(parameters, RandomizeConnection);
						break;
					}

				case AvailableRequestHeaderType.Cookie:
					{
						RequestValue = RandomizeUtility.RandomString(parameters, RandomizeCookie);
						break;
					}

				case AvailableRequestHeaderType.Custom:
					{
						RequestValue = RandomizeUtility.RandomString(parameters, RandomizeCustom);
						// Even for Custom, a header name is set only when this boolean comes out
						// true; otherwise HeaderName stays null and GetHeaderKeyString falls back
						// to "(NA)".
						bool hasHeaderName = RandomizeUtility.RandomBoolean(parameters, RandomizeHasHeaderName);
						if (hasHeaderName)
							HeaderName = RandomizeUtility.RandomString(parameters, RandomizeHeaderName);
						break;
					}

				case AvailableRequestHeaderType.DnsOverride:
					{
						RequestValue = RandomizeUtility.RandomString(parameters, RandomizeDnsOverride);
						break;
					}

				case AvailableRequestHeaderType.DnsResolverOverride:
					{
						RequestValue = RandomizeUtility.RandomString(parameters, RandomizeDnsResolverOverride);
						break;
					}

				case AvailableRequestHeaderType.RequestBlock:
					{
						break;
					}

				case AvailableRequestHeaderType.RequestDelay:
					{
						RequestValue = RandomizeUtility.RandomShort(parameters, RandomizeRequestDelay).ToString(CultureInfo.InvariantCulture);
						break;
					}

				case AvailableRequestHeaderType.RequestOverride:
					{
						RequestValue = RandomizeUtility.RandomString(parameters, RandomizeRequestOverride);
						break;
					}

				case AvailableRequestHeaderType.Pragma:
					{
						RequestValue = RandomizeUtility.RandomString(parameters, RandomizePragma);
						break;
					}

				case AvailableRequestHeaderType.Referrer:
					{
						RequestValue = RandomizeUtility.RandomString(parameters, RandomizeReferrer);
						break;
					}

				case AvailableRequestHeaderType.Host:
					{
						RequestValue = RandomizeUtility.RandomString(parameters, RandomizeHost);
						break;
					}

				case AvailableRequestHeaderType.UserAgent:
					{
						RequestValue = RandomizeUtility.RandomString(parameters, RandomizeUserAgent);
						break;
					}
					#endregion
			}

			byte version = Version;
			// Patterns are added only for version 2 and above, where every format can store them,
			// and only when a value exists.
			if (version > 1 && _requestValue != null)
			{
				if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasChildHostPattern))
					ChildHostPattern = RandomizeUtility.RandomString(parameters, RandomizeChildHostPattern);
			}
		}
		#endregion

		#region Public Methods
		public string GetHeaderString()
		{
			// Uses the stored value; returns null when that value is null or empty.
			return GetHeaderString(_requestValue);
		}

		public string GetHeaderKeyString()
		{
			string s;
			// Built-in types use the wire name from the map; Custom and any unmapped id fall back
			// to HeaderName, or to "(NA)" when that is null.
			if (!_dictionaryNonCustomRequestHeaderKeys.TryGetValue((AvailableRequestHeaderType)_requestHeaderTypeId, out s))
				s = _headerName ?? "(NA)"; // If for some reason we don't have a HeaderName, then we have to do something. Let's substitute some value.
			return (s);
		}

		/// <summary>
		/// Returns something like "HeaderName:MyHost.com"
		/// </summary>
		public string GetHeaderKeyWithChildHostPatternString()
		{
			string retVal;
			string headerKey = GetHeaderKeyString();
			// Example: key "Host" with pattern "api.x" gives "Host:api.x"; an empty or null
			// pattern gives just "Host".
			if (string.IsNullOrEmpty(_childHostPattern))
			{
				retVal = headerKey;
			}
			else
			{
				retVal = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", headerKey, _childHostPattern);
			}
			return retVal;
		}

		public string GetHeaderString(string requestValue)
		{
			string s = null;
			// Null or empty values produce null instead of a header line, so callers can skip the
			// header.
			if (!String.IsNullOrEmpty(requestValue))
			{
				// Example: UserAgent with "Mozilla/4.0" gives "User-Agent: Mozilla/4.0" followed
				// by CRLF, the line ending of an HTTP header.
				s = string.Format(CultureInfo.InvariantCulture, "{0}: {1}\r\n", GetHeaderKeyString(), requestValue);
			}
			return (s);
		}

		public void InitializeSequentialListDictionary()
		{
            // Each call replaces any earlier dictionary, so the count restarts from what
            // ComposeData adds for this value.
            _sequentialListDictionary = new SequentialListDictionary();
            // The composed result is passed through the RequestValue setter, so the length limit
            // for the current version applies to it.
            RequestValue = SyntheticNodeMacroUtility.ComposeData(_requestValue, DateTime.MinValue, null, 0, _sequentialListDictionary, true);
        }

		private void CheckRequestValueLength(byte version)
		{
			// Applies below version 3, including version 0. Example: a 300-character value keeps
			// its first 255 characters, and null, empty or shorter values are left alone.
			if (version < 3 && !string.IsNullOrEmpty(_requestValue) && _requestValue.Length > 255)
			{
				_requestValue = _requestValue.Substring(0, 255);
			}
		}
		#endregion
	}
}
