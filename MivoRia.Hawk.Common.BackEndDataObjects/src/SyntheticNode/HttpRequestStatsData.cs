/*
 * Accumulates HTTP request statistics for one synthetic run: redirection and cache-hit counters, a
 * request count for each of nine content types, and for each type an optional byte total and an
 * optional load-time total in milliseconds. Values arrive through Apply, which adds one waterfall
 * metric or merges another instance, or through Randomize, or through one of four readers:
 * versioned binary, versioned JSON array, keyed JSON dictionary, and XML. The base-class Version
 * decides which fields the binary and JSON array forms carry, so a writer and its reader must see
 * the same version. Byte and timing values are written in binary only for types whose count is
 * positive, so counts must be read before the metrics that depend on them. The same state also
 * feeds ToString, two monitor HTML rows and keyword macros.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
#pragma warning disable 649

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	/// <summary>
	/// Holds counters and per-content-type totals and serializes them to binary, JSON array, JSON
	/// dictionary and XML. Every reader resets the fields it may not fill, so one instance can be
	/// reused. Equality compares all counters, byte totals and timings, and compares base data only
	/// after a versioned read.
	/// </summary>
	[Serializable]
	[DataContract]
	public class HttpRequestStatsData : BaseVersionedData, ICloneable, IEquatable<HttpRequestStatsData>, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize
	{
		/// <summary>
		/// Most counters are bytes, so Apply caps them at 255 instead of letting them wrap. Image
		/// and script counts are shorts, which allows up to 32767 requests of those types.
		/// </summary>
		private byte                 _countRedirections;
		private byte                 _countCached;
		private short                _countContentTypeImage;
		private short                _countContentTypeScript;
		private byte                 _countContentTypeHtml;
		private byte                 _countContentTypeCss;
		private byte                 _countContentTypeXml;
		private byte                 _countContentTypeFlash;
		private byte                 _countContentTypeFont;
		private byte                 _countContentTypeMedia;
		private byte                 _countContentTypeOther;
		/// <summary>
		/// Byte totals per content type. Null means no total is known, which is separate from a
		/// known zero. Writers skip a null total or write it as 0, depending on the format.
		/// </summary>
		private uint?                _countBytesCss;
		private uint?                _countBytesFlash;
		private uint?                _countBytesFont;
		private uint?                _countBytesHtml;
		private uint?                _countBytesImage;
		private uint?                _countBytesMedia;
		private uint?                _countBytesOther;
		private uint?                _countBytesScript;
		private uint?                _countBytesXml;
		/// <summary>
		/// Summed load times in milliseconds per content type. Like the byte totals, they stay null
		/// until a metric, a merge or a reader supplies a value.
		/// </summary>
		private uint?                _timingCssMSec;
		private uint?                _timingFlashMSec;
		private uint?                _timingFontMSec;
		private uint?                _timingHtmlMSec;
		private uint?                _timingImageMSec;
		private uint?                _timingMediaMSec;
		private uint?                _timingOtherMSec;
		private uint?                _timingScriptMSec;
		private uint?                _timingXmlMSec;
		/// <summary>
		/// Set true by the binary and JSON array readers and false by Clear. Equals compares
		/// base-class data only while this flag is true on the instance being asked.
		/// </summary>
		private bool                 _isVersionSerialized;

		/// <summary>
		/// Plain data-contract accessors with no validation. A byte total set here is kept even
		/// when the matching type count is zero, but the binary writer drops it because it writes
		/// metrics only for positive counts.
		/// </summary>
		[DataMember]
		public uint? CountBytesCss
		{
			get { return _countBytesCss; }
			set { _countBytesCss = value; }
		}
		[DataMember]
		public uint? CountBytesFlash
		{
			get { return _countBytesFlash; }
			set { _countBytesFlash = value; }
		}
		[DataMember]
		public uint? CountBytesFont
		{
			get { return _countBytesFont; }
			set { _countBytesFont = value; }
		}
		[DataMember]
		public uint? CountBytesHtml
		{
			get { return _countBytesHtml; }
			set { _countBytesHtml = value; }
		}
		[DataMember]
		public uint? CountBytesImage
		{
			get { return _countBytesImage; }
			set { _countBytesImage = value; }
		}
		[DataMember]
		public uint? CountBytesMedia
		{
			get { return _countBytesMedia; }
			set { _countBytesMedia = value; }
		}
		[DataMember]
		public uint? CountBytesOther
		{
			get { return _countBytesOther; }
			set { _countBytesOther = value; }
		}
		[DataMember]
		public uint? CountBytesScript
		{
			get { return _countBytesScript; }
			set { _countBytesScript = value; }
		}
		[DataMember]
		public uint? CountBytesXml
		{
			get { return _countBytesXml; }
			set { _countBytesXml = value; }
		}
		[DataMember]
		public uint? TimingCssMSec
		{
			get { return _timingCssMSec; }
			set { _timingCssMSec = value; }
		}
		[DataMember]
		public uint? TimingFlashMSec
		{
			get { return _timingFlashMSec; }
			set { _timingFlashMSec = value; }
		}
		[DataMember]
		public uint? TimingFontMSec
		{
			get { return _timingFontMSec; }
			set { _timingFontMSec = value; }
		}
		[DataMember]
		public uint? TimingHtmlMSec
		{
			get { return _timingHtmlMSec; }
			set { _timingHtmlMSec = value; }
		}
		[DataMember]
		public uint? TimingImageMSec
		{
			get { return _timingImageMSec; }
			set { _timingImageMSec = value; }
		}
		[DataMember]
		public uint? TimingMediaMSec
		{
			get { return _timingMediaMSec; }
			set { _timingMediaMSec = value; }
		}
		[DataMember]
		public uint? TimingOtherMSec
		{
			get { return _timingOtherMSec; }
			set { _timingOtherMSec = value; }
		}
		[DataMember]
		public uint? TimingScriptMSec
		{
			get { return _timingScriptMSec; }
			set { _timingScriptMSec = value; }
		}
		[DataMember]
		public uint? TimingXmlMSec
		{
			get { return _timingXmlMSec; }
			set { _timingXmlMSec = value; }
		}
	
		/// <summary>
		/// Byte counters are stored as given. Unlike the image and script properties, these setters
		/// have no range rule, because a byte cannot be negative.
		/// </summary>
		[DataMember]
		public byte CountCached
		{
			get { return _countCached; }
			set { _countCached = value; }
		}
		[DataMember]
		[SuppressMessage("Microsoft.Naming", "CA1702")]
		[SuppressMessage("Microsoft.Naming", "CA1704")]
		public byte CountContentTypeCss
		{
			get { return _countContentTypeCss; }
			set { _countContentTypeCss = value; }
		}
		[DataMember]
		[SuppressMessage("Microsoft.Naming", "CA1702")]
		public byte CountContentTypeFlash
		{
			get { return _countContentTypeFlash; }
			set { _countContentTypeFlash = value; }
		}
		[DataMember]
		[SuppressMessage("Microsoft.Naming", "CA1702")]
		public byte CountContentTypeFont
		{
			get { return _countContentTypeFont; }
			set { _countContentTypeFont = value; }
		}
		[DataMember]
		[SuppressMessage("Microsoft.Naming", "CA1702")]
		public byte CountContentTypeHtml
		{
			get { return _countContentTypeHtml; }
			set { _countContentTypeHtml = value; }
		}
		/// <summary>
		/// The setter turns negative input into 0, so setting -3 stores 0 and setting 7 stores 7.
		/// Readers and Apply write the field directly, so this rule applies only to callers that
		/// use the property.
		/// </summary>
		[DataMember]
		public short CountContentTypeImage
		{
			get { return _countContentTypeImage; }
			set
			{
				if (0 <= value)
				{
					_countContentTypeImage = value;
				}
				else
				{
					_countContentTypeImage = 0;
				}
			}
		}
		[DataMember]
		public byte CountContentTypeMedia
		{
			get { return _countContentTypeMedia; }
			set { _countContentTypeMedia = value; }
		}
		[DataMember]
		public byte CountContentTypeOther
		{
			get { return _countContentTypeOther; }
			set { _countContentTypeOther = value; }
		}
		/// <summary>
		/// Uses the same negative-to-zero rule as CountContentTypeImage. For example, -1 becomes 0
		/// and 12 stays 12. Direct field writes elsewhere skip this setter.
		/// </summary>
		[DataMember]
		[SuppressMessage("Microsoft.Naming", "CA1702")]
		public short CountContentTypeScript
		{
			get { return _countContentTypeScript; }
			set
			{
				if (0 <= value)
				{
					_countContentTypeScript = value;
				}
				else
				{
					_countContentTypeScript = 0;
				}
			}
		}
		[DataMember]
		public byte CountContentTypeXml
		{
			get { return _countContentTypeXml; }
			set { _countContentTypeXml = value; }
		}
		[DataMember]
		public byte CountRedirections
		{
			get { return _countRedirections; }
			set { _countRedirections = value; }
		}
		
		/// <summary>
		/// True when any of the nine per-type counts is positive. Redirections, cache hits and byte
		/// or timing totals do not count. The dictionary-JSON and XML writers check it before they
		/// create any ContentType, Byte or Timing sections.
		/// </summary>
		public bool HasContentTypes
		{
			get
			{
				return 0 < _countContentTypeImage ||
					   0 < _countContentTypeScript ||
					   0 < _countContentTypeHtml ||
					   0 < _countContentTypeCss ||
					   0 < _countContentTypeXml ||
					   0 < _countContentTypeFlash ||
					   0 < _countContentTypeFont ||
					   0 < _countContentTypeMedia ||
					   0 < _countContentTypeOther;
			}
		}
		/// <summary>
		/// Checks only the counters. An instance whose counts are all zero is empty even if stray
		/// byte or timing totals are still set.
		/// </summary>
		public bool IsEmpty {get{return _countRedirections == 0 && _countCached == 0 && !HasContentTypes;}}

		#region Serialization/Deserialization

		private const int JsonSizeV1 = 10; // [0]version [1]redir [2]countImage [3]countScript [4]countHtml [5]countCss [6]countXml [7]countFlash [8]countMedia [9]countOther
		private const int JsonSizeV2 = 11; // [10]cached
		private const int JsonSizeV3 = 21; // [11]font [12:20]contentBytes

		/// <summary>
		/// Reports the constant 4, which the base class uses as this type's current version.
		/// </summary>
		public override byte CurrentVersion {get{return CurrentVersionValue;}}
		[SuppressMessage("Microsoft.Naming","CA1704")]
		public virtual int JsonSize {get {byte v = Version; return (v <= 1) ? JsonSizeV1 : JsonSizeV2;}}

		/// <summary>
		/// The binary and JSON array writers include byte totals only when Version is above 2, and
		/// timings only when it is above 3. Version 4 is therefore the first that carries all
		/// fields.
		/// </summary>
		public const byte CurrentVersionValue = 4;
		public const string ClassName = "HttpRequestStatsData";
		/// <summary>
		/// Every randomize key is ClassName, a dot and the member name. Each key is paired below
		/// with a default RandomizeParameter of the same suffix, and those defaults are passed to
		/// RandomizeUtility together with the caller's dictionary.
		/// </summary>
		public const string RandomizeVersionKey = ClassName+".Version";
		public const string RandomizeCountBytesCssKey = ClassName+".CountBytesCss";
		public const string RandomizeCountBytesFlashKey = ClassName+".CountBytesFlash";
		public const string RandomizeCountBytesFontKey = ClassName+".CountBytesFont";
		public const string RandomizeCountBytesHtmlKey = ClassName+".CountBytesHtml";
		public const string RandomizeCountBytesImageKey = ClassName+".CountBytesImage";
		public const string RandomizeCountBytesMediaKey = ClassName+".CountBytesMedia";
		public const string RandomizeCountBytesOtherKey = ClassName+".CountBytesOther";
		public const string RandomizeCountBytesScriptKey = ClassName+".CountBytesScript";
		public const string RandomizeCountBytesXmlKey = ClassName+".CountBytesXml";
		public const string RandomizeTimingCssMSecKey = ClassName+".TimingCssMSec";
		public const string RandomizeTimingFlashMSecKey = ClassName+".TimingFlashMSec";
		public const string RandomizeTimingFontMSecKey = ClassName+".TimingFontMSec";
		public const string RandomizeTimingHtmlMSecKey = ClassName+".TimingHtmlMSec";
		public const string RandomizeTimingImageMSecKey = ClassName+".TimingImageMSec";
		public const string RandomizeTimingMediaMSecKey = ClassName+".TimingMediaMSec";
		public const string RandomizeTimingOtherMSecKey = ClassName+".TimingOtherMSec";
		public const string RandomizeTimingScriptMSecKey = ClassName+".TimingScriptMSec";
		public const string RandomizeTimingXmlMSecKey = ClassName+".TimingXmlMSec";
		public const string RandomizeCountCachedKey = ClassName+".CountCached";
		public const string RandomizeCountContentTypeCssKey = ClassName+".CountContentTypeCss";
		public const string RandomizeCountContentTypeFlashKey = ClassName+".CountContentTypeFlash";
		public const string RandomizeCountContentTypeFontKey = ClassName+".CountContentTypeFont";
		public const string RandomizeCountContentTypeHtmlKey = ClassName+".CountContentTypeHtml";
		public const string RandomizeCountContentTypeImageKey = ClassName+".CountContentTypeImage";
		public const string RandomizeCountContentTypeMediaKey = ClassName+".CountContentTypeMedia";
		public const string RandomizeCountContentTypeOtherKey = ClassName+".CountContentTypeOther";
		[SuppressMessage("Microsoft.Naming","CA1702")]
		public const string RandomizeCountContentTypeScriptKey = ClassName+".CountContentTypeScript";
		public const string RandomizeCountContentTypeXmlKey = ClassName+".CountContentTypeXml";
		public const string RandomizeCountRedirectionsKey = ClassName+".CountRedirections";

		#region Randomization

		/// <summary>
		/// The version parameter is a one-entry list holding CurrentVersionValue. With this
		/// default, Randomize produces version-4 data, so cached counts, font counts, byte totals
		/// and timings are all generated.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new[] {(long)CurrentVersionValue});
		/// <summary>
		/// Two-number parameters give a lower and upper bound for RandomizeUtility. Byte-size
		/// ranges differ by type, for example 100 to 1000 for CSS and 10000 to 1000000 for HTML,
		/// images and media.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountCached = new RandomizeParameter(RandomizeCountCachedKey, 0, 5);
		private static readonly RandomizeParameter RandomizeCountBytesCss = new RandomizeParameter(RandomizeCountBytesCssKey, 100, 1000);
		private static readonly RandomizeParameter RandomizeCountBytesFlash = new RandomizeParameter(RandomizeCountBytesFlashKey, 10000, 100000);
		private static readonly RandomizeParameter RandomizeCountBytesFont = new RandomizeParameter(RandomizeCountBytesFontKey, 1000, 10000);
		private static readonly RandomizeParameter RandomizeCountBytesHtml = new RandomizeParameter(RandomizeCountBytesHtmlKey, 10000, 1000000);
		private static readonly RandomizeParameter RandomizeCountBytesImage = new RandomizeParameter(RandomizeCountBytesImageKey, 10000, 1000000);
		private static readonly RandomizeParameter RandomizeCountBytesMedia = new RandomizeParameter(RandomizeCountBytesMediaKey, 10000, 1000000);
		private static readonly RandomizeParameter RandomizeCountBytesOther = new RandomizeParameter(RandomizeCountBytesOtherKey, 100, 10000);
		private static readonly RandomizeParameter RandomizeCountBytesScript = new RandomizeParameter(RandomizeCountBytesScriptKey, 1000, 100000);
		private static readonly RandomizeParameter RandomizeCountBytesXml = new RandomizeParameter(RandomizeCountBytesXmlKey, 1000, 10000);
		/// <summary>
		/// Every timing parameter uses the same range of 1 to 100000 milliseconds, whatever the
		/// content type.
		/// </summary>
		private static readonly RandomizeParameter RandomizeTimingCssMSec = new RandomizeParameter(RandomizeTimingCssMSecKey, 1, 100000);
		private static readonly RandomizeParameter RandomizeTimingFlashMSec = new RandomizeParameter(RandomizeTimingFlashMSecKey, 1, 100000);
		private static readonly RandomizeParameter RandomizeTimingFontMSec = new RandomizeParameter(RandomizeTimingFontMSecKey, 1, 100000);
		private static readonly RandomizeParameter RandomizeTimingHtmlMSec = new RandomizeParameter(RandomizeTimingHtmlMSecKey, 1, 100000);
		private static readonly RandomizeParameter RandomizeTimingImageMSec = new RandomizeParameter(RandomizeTimingImageMSecKey, 1, 100000);
		private static readonly RandomizeParameter RandomizeTimingMediaMSec = new RandomizeParameter(RandomizeTimingMediaMSecKey, 1, 100000);
		private static readonly RandomizeParameter RandomizeTimingOtherMSec = new RandomizeParameter(RandomizeTimingOtherMSecKey, 1, 100000);
		private static readonly RandomizeParameter RandomizeTimingScriptMSec = new RandomizeParameter(RandomizeTimingScriptMSecKey, 1, 100000);
		private static readonly RandomizeParameter RandomizeTimingXmlMSec = new RandomizeParameter(RandomizeTimingXmlMSecKey, 1, 100000);
		/// <summary>
		/// CSS, image and script counts have a lower bound of 1, so randomized data always has
		/// those types before any caller overrides apply. Randomize then always generates byte
		/// totals and timings for them when the version allows.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountContentTypeCss = new RandomizeParameter(RandomizeCountContentTypeCssKey, 1, 20);
		private static readonly RandomizeParameter RandomizeCountContentTypeFlash = new RandomizeParameter(RandomizeCountContentTypeFlashKey, 0, 5);
		/// <summary>
		/// The font count comes from a list of six values, three of which are zero. Font requests
		/// are therefore absent in a large share of randomized records.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountContentTypeFont = new RandomizeParameter(RandomizeCountContentTypeFontKey, new[] {0L, 0L, 0L, 1L, 2L, 3L});
		private static readonly RandomizeParameter RandomizeCountContentTypeHtml = new RandomizeParameter(RandomizeCountContentTypeHtmlKey, 0, 5);
		private static readonly RandomizeParameter RandomizeCountContentTypeImage = new RandomizeParameter(RandomizeCountContentTypeImageKey, 1, 30);
		private static readonly RandomizeParameter RandomizeCountContentTypeMedia = new RandomizeParameter(RandomizeCountContentTypeMediaKey, 0, 105);
		private static readonly RandomizeParameter RandomizeCountContentTypeOther = new RandomizeParameter(RandomizeCountContentTypeOtherKey, 0, 5);
		private static readonly RandomizeParameter RandomizeCountContentTypeScript = new RandomizeParameter(RandomizeCountContentTypeScriptKey, 1, 20);
		private static readonly RandomizeParameter RandomizeCountContentTypeXml = new RandomizeParameter(RandomizeCountContentTypeXmlKey, 0, 5);
		private static readonly RandomizeParameter RandomizeCountRedirections = new RandomizeParameter(RandomizeCountRedirectionsKey, 0, 10);
		/// <summary>
		/// 100 * 1000 gives 100000, the same figure as the upper bound of every timing parameter
		/// above.
		/// </summary>
		private const long MaxRandomizeMsecTime = 100*1000;

		#endregion

		/// <summary>
		/// These names serve as keys in the JSON dictionary form and as element names in the XML
		/// form, so both formats share one tree. The section names Counter, Byte, Response and
		/// Timing appear as literals in the writers and readers.
		/// </summary>
		private const string JsonKeyContentType = "ContentType";
		private const string JsonSubKeyCached = "Cached";
		/// <summary>
		/// Internal rather than private, so other types in the assembly can use the same key for
		/// the redirection counter.
		/// </summary>
		internal const string JsonSubKeyRedirections = "Redirections";
		private const string JsonSubKeyContentTypeCss = "Css";
		private const string JsonSubKeyContentTypeFlash = "Flash";
		private const string JsonSubKeyContentTypeFont = "Font";
		private const string JsonSubKeyContentTypeHtml = "Html";
		private const string JsonSubKeyContentTypeImage = "Image";
		private const string JsonSubKeyContentTypeMedia = "Media";
		private const string JsonSubKeyContentTypeOther = "Other";
		private const string JsonSubKeyContentTypeScript = "Script";
		private const string JsonSubKeyContentTypeXml = "Xml";

		#region Xml/Json Macros

		/// <summary>
		/// Resolves one template keyword against this instance and returns true only when the
		/// keyword is known. Matching ignores case because the keyword is lower-cased first. A null
		/// keyword throws on ToLowerInvariant.
		/// </summary>
		public bool HandleMacros(string keyword, string[] parameters, out string result)
		{
			result = null;
			switch (keyword.ToLowerInvariant()) // resolve of one of our macros
			{
				case "byteresponsecontenttypeimage":
					// Byte and timing macros return an empty string when the total is null.
					// Counter macros always return a number, even zero.
					result = !_countBytesImage.HasValue ? string.Empty : _countBytesImage.Value.ToString();
					break;
				case "byteresponsecontenttypescript":
					result = !_countBytesScript.HasValue ? string.Empty : _countBytesScript.Value.ToString();
					break;
				case "byteresponsecontenttypehtml":
					result = !_countBytesHtml.HasValue ? string.Empty : _countBytesHtml.Value.ToString();
					break;
				case "byteresponsecontenttypecss":
					result = !_countBytesCss.HasValue ? string.Empty : _countBytesCss.Value.ToString();
					break;
				case "byteresponsecontenttypexml":
					result = !_countBytesXml.HasValue ? string.Empty : _countBytesXml.Value.ToString();
					break;
				case "byteresponsecontenttypeflash":
					result = !_countBytesFlash.HasValue ? string.Empty : _countBytesFlash.Value.ToString();
					break;
				case "byteresponsecontenttypemedia":
					result = !_countBytesMedia.HasValue ? string.Empty : _countBytesMedia.Value.ToString();
					break;
				case "byteresponsecontenttypefont":
					result = !_countBytesFont.HasValue ? string.Empty : _countBytesFont.Value.ToString();
					break;
				case "byteresponsecontenttypeother":
					result = !_countBytesOther.HasValue ? string.Empty : _countBytesOther.Value.ToString();
					break;
				case "counterredirections":
					result = _countRedirections.ToString();
					break;
				case "countercached":
					result = _countCached.ToString();
					break;
				case "countercontenttypeimage":
					result = _countContentTypeImage.ToString();
					break;
				case "countercontenttypescript":
					result = _countContentTypeScript.ToString();
					break;
				case "countercontenttypehtml":
					result = _countContentTypeHtml.ToString();
					break;
				case "countercontenttypecss":
					result = _countContentTypeCss.ToString();
					break;
				case "countercontenttypexml":
					result = _countContentTypeXml.ToString();
					break;
				case "countercontenttypeflash":
					result = _countContentTypeFlash.ToString();
					break;
				case "countercontenttypemedia":
					result = _countContentTypeMedia.ToString();
					break;
				case "countercontenttypefont":
					result = _countContentTypeFont.ToString();
					break;
				case "countercontenttypeother":
					result = _countContentTypeOther.ToString();
					break;
				// Conditional and switch macros go to LogicNode, with this method passed as the
				// resolver, so keywords inside their parameters are evaluated against this same
				// instance.
				case "if":
					result = LogicNode.HandleMacroUsingIf(parameters, HandleMacros, false, false);
					break;
				case "switch":
					result = LogicNode.HandleMacroUsingSwitch(parameters, HandleMacros, true, false);
					break;
				case "timingcontenttypeimage":
					result = !_timingImageMSec.HasValue ? string.Empty : _timingImageMSec.Value.ToString();
					break;
				case "timingcontenttypescript":
					result = !_timingScriptMSec.HasValue ? string.Empty : _timingScriptMSec.Value.ToString();
					break;
				case "timingcontenttypehtml":
					result = !_timingHtmlMSec.HasValue ? string.Empty : _timingHtmlMSec.Value.ToString();
					break;
				case "timingcontenttypecss":
					result = !_timingCssMSec.HasValue ? string.Empty : _timingCssMSec.Value.ToString();
					break;
				case "timingcontenttypexml":
					result = !_timingXmlMSec.HasValue ? string.Empty : _timingXmlMSec.Value.ToString();
					break;
				case "timingcontenttypeflash":
					result = !_timingFlashMSec.HasValue ? string.Empty : _timingFlashMSec.Value.ToString();
					break;
				case "timingcontenttypemedia":
					result = !_timingMediaMSec.HasValue ? string.Empty : _timingMediaMSec.Value.ToString();
					break;
				case "timingcontenttypefont":
					result = !_timingFontMSec.HasValue ? string.Empty : _timingFontMSec.Value.ToString();
					break;
				case "timingcontenttypeother":
					result = !_timingOtherMSec.HasValue ? string.Empty : _timingOtherMSec.Value.ToString();
					break;
			}
			// An unknown keyword leaves result null, which yields false. A known keyword returns
			// true even when it resolves to an empty string.
			return result != null;
		}

		#endregion

		/// <summary>
		/// Adjusts a randomize parameter dictionary for the requested version by delegating to
		/// RandomizeUtility with this class's current version and version key.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		#region Binary Read/Write

		/// <summary>
		/// Writes a four-byte metric only when the type's count is positive, and writes a null
		/// metric as 0. Example: CSS count 2 with null bytes writes 0, and the binary reader later
		/// restores it as 0, not null.
		/// </summary>
		private static void WriteContentMetric(BinaryWriter writer, short countContentType, uint? countMetric)
		{
			if (0 >= countContentType)
				return;
			writer.Write(countMetric ?? 0);
		}
		/// <summary>
		/// Mirrors WriteContentMetric. Four bytes are read only when the count already in the field
		/// is positive; otherwise the ref target keeps its value, which Read has already reset to
		/// null. The counts must therefore be read before any metric.
		/// </summary>
		private static void ReadContentMetric(BinaryReader reader, short countContentType, ref uint? countBytes)
		{
			if (0 >= countContentType)
				return;
			countBytes = reader.ReadUInt32();
		}

		#endregion

		#region JSON Read/Write

		/// <summary>
		/// Builds one monitor table cell. A non-positive count gives a non-breaking space.
		/// Otherwise the text is the count followed by the bytes in invariant group format, wrapped
		/// by HtmlUtility.Nobr; for example, 3 and 12345 give 3 (12,345). A null byte total shows
		/// as 0.
		/// </summary>
		private static string GetContentTypeInfo(short countContentType, uint? countBytes)
		{
			return 0 >= countContentType
				       ? "&nbsp;"
				       : HtmlUtility.Nobr(string.Format(CultureInfo.InvariantCulture,
				                                        "{0} ({1:n0})",
				                                        countContentType,
				                                        (countBytes ?? 0)));
		}
		/// <summary>
		/// Converts one JSON array element to a nullable total and maps 0 to null. This reverses
		/// the array writer, which stores null as 0, but it also means a real total of 0 reads back
		/// as null.
		/// </summary>
		private static uint? ReadContentMetric(JsonObject json)
		{
			uint value = (uint)json.IntegerObject;
			return 0u >= value ? (uint?)null : value;
		}

		#endregion

		#endregion

		#region ToString

		/// <summary>
		/// Lists only the nonzero counters, each as a comma-prefixed fragment, and leaves out
		/// timings. Example: redirections 1 and image 3 with 12000 bytes give request_stats:
		/// redir=1, image=3 (12,000). When nothing is positive, the result is an empty string.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			if (0 < _countRedirections)
			{
				sb.AppendFormat(CultureInfo.InvariantCulture, ", redir={0}", _countRedirections);
			}
			if (0 < _countCached)
			{
				sb.AppendFormat(CultureInfo.InvariantCulture, ", cache={0}", _countCached);
			}
			if (0 < _countContentTypeImage)
			{
				sb.AppendFormat(CultureInfo.InvariantCulture,
				                ", image={0} ({1:n0})",
				                _countContentTypeImage,
				                _countBytesImage ?? 0);
			}
			if (0 < _countContentTypeScript)
			{
				sb.AppendFormat(CultureInfo.InvariantCulture,
				                ", script={0} ({1:n0})",
				                _countContentTypeScript,
				                _countBytesScript ?? 0);
			}
			if (0 < _countContentTypeHtml)
			{
				sb.AppendFormat(CultureInfo.InvariantCulture,
				                ", html={0} ({1:n0})",
				                _countContentTypeHtml,
				                _countBytesHtml ?? 0);
			}
			if (0 < _countContentTypeCss)
			{
				sb.AppendFormat(CultureInfo.InvariantCulture,
				                ", css={0} ({1:n0})",
				                _countContentTypeCss,
				                _countBytesCss ?? 0);
			}
			if (0 < _countContentTypeXml)
			{
				sb.AppendFormat(CultureInfo.InvariantCulture,
				                ", xml={0} ({1:n0})",
				                _countContentTypeXml,
				                _countBytesXml ?? 0);
			}
			if (0 < _countContentTypeFlash)
			{
				sb.AppendFormat(CultureInfo.InvariantCulture,
				                ", flash={0} ({1:n0})",
				                _countContentTypeFlash,
				                _countBytesFlash ?? 0);
			}
			if (0 < _countContentTypeMedia)
			{
				sb.AppendFormat(CultureInfo.InvariantCulture,
				                ", media={0} ({1:n0})",
				                _countContentTypeMedia,
				                _countBytesMedia ?? 0);
			}
			if (0 < _countContentTypeFont)
			{
				sb.AppendFormat(CultureInfo.InvariantCulture,
				                ", font={0} ({1:n0})",
				                _countContentTypeFont,
				                _countBytesFont ?? 0);
			}
			if (0 < _countContentTypeOther)
			{
				sb.AppendFormat(CultureInfo.InvariantCulture,
				                ", other={0} ({1:n0})",
				                _countContentTypeOther,
				                _countBytesOther ?? 0);
			}
			// Substring(2) removes the leading comma and space of the first fragment. The length
			// check keeps the call off an empty builder and returns an empty string in that case.
			return 0 < sb.Length ? string.Format(CultureInfo.InvariantCulture, "request_stats:  {0}", sb.ToString().Substring(2)) : string.Empty;
		}

		#endregion

		#region ICloneable

		/// <summary>
		/// Returns a field-by-field copy made by the copy constructor. Every value field is a value
		/// type or a nullable, so the copy shares no mutable state with the source.
		/// </summary>
		public object Clone() { return new HttpRequestStatsData(this); }

		#endregion

		#region Constructors

		public HttpRequestStatsData() {}
		/// <summary>
		/// The base constructor copies the base-class data. _isVersionSerialized is not copied, so
		/// a clone starts with it false, and its Equals ignores base data until a versioned read
		/// sets the flag again.
		/// </summary>
		public HttpRequestStatsData(HttpRequestStatsData copyFrom) : base(copyFrom)
		{
			_countBytesCss = copyFrom._countBytesCss;
			_countBytesFlash = copyFrom._countBytesFlash;
			_countBytesFont = copyFrom._countBytesFont;
			_countBytesHtml = copyFrom._countBytesHtml;
			_countBytesImage = copyFrom._countBytesImage;
			_countBytesMedia = copyFrom._countBytesMedia;
			_countBytesOther = copyFrom._countBytesOther;
			_countBytesScript = copyFrom._countBytesScript;
			_countBytesXml = copyFrom._countBytesXml;
			_timingCssMSec = copyFrom._timingCssMSec;
			_timingFlashMSec = copyFrom._timingFlashMSec;
			_timingFontMSec = copyFrom._timingFontMSec;
			_timingHtmlMSec = copyFrom._timingHtmlMSec;
			_timingImageMSec = copyFrom._timingImageMSec;
			_timingMediaMSec = copyFrom._timingMediaMSec;
			_timingOtherMSec = copyFrom._timingOtherMSec;
			_timingScriptMSec = copyFrom._timingScriptMSec;
			_timingXmlMSec = copyFrom._timingXmlMSec;

			_countCached = copyFrom._countCached;
			_countContentTypeCss = copyFrom._countContentTypeCss;
			_countContentTypeFont = copyFrom._countContentTypeFont;
			_countContentTypeFlash = copyFrom._countContentTypeFlash;
			_countContentTypeHtml = copyFrom._countContentTypeHtml;
			_countContentTypeImage = copyFrom._countContentTypeImage;
			_countContentTypeMedia = copyFrom._countContentTypeMedia;
			_countContentTypeOther = copyFrom._countContentTypeOther;
			_countContentTypeScript = copyFrom._countContentTypeScript;
			_countContentTypeXml = copyFrom._countContentTypeXml;
			_countRedirections = copyFrom._countRedirections;
		}
		#endregion

		#region BinaryReader/BinaryWriter

		/// <summary>
		/// Writes the base data first, then the counters that every version has, then later fields
		/// nested by version. The order must match Read exactly, because the stream has no field
		/// markers.
		/// </summary>
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			writer.Write(_countRedirections);
			writer.Write(_countContentTypeImage);
			writer.Write(_countContentTypeScript);
			writer.Write(_countContentTypeHtml);
			writer.Write(_countContentTypeCss);
			writer.Write(_countContentTypeXml);
			writer.Write(_countContentTypeFlash);
			writer.Write(_countContentTypeMedia);
			writer.Write(_countContentTypeOther);
			// Reads Version once after base.Write so every gate below sees the same value. For
			// version 1, the record ends after the other-type count.
			byte v = Version;
			if (v > 1)
			{
				writer.Write(_countCached);
				if (v > 2)
				{
					// The font count goes before any metric because WriteContentMetric for fonts
					// depends on it, and the reader needs that count before deciding whether font
					// bytes follow.
					writer.Write(_countContentTypeFont);
					// Metrics follow in alphabetical type order (CSS, Flash, Font, HTML, Image,
					// Media, Other, Script, XML), which differs from the counter order above. Read
					// uses the same alphabetical order.
					WriteContentMetric(writer, _countContentTypeCss, _countBytesCss);
					WriteContentMetric(writer, _countContentTypeFlash, _countBytesFlash);
					WriteContentMetric(writer, _countContentTypeFont, _countBytesFont);
					WriteContentMetric(writer, _countContentTypeHtml, _countBytesHtml);
					WriteContentMetric(writer, _countContentTypeImage, _countBytesImage);
					WriteContentMetric(writer, _countContentTypeMedia, _countBytesMedia);
					WriteContentMetric(writer, _countContentTypeOther, _countBytesOther);
					WriteContentMetric(writer, _countContentTypeScript, _countBytesScript);
					WriteContentMetric(writer, _countContentTypeXml, _countBytesXml);
					// Timings follow the byte totals in the same type order and under the same
					// positive-count rule, so a version-4 record has up to 18 four-byte values.
					if (v > 3)
					{
						WriteContentMetric(writer, _countContentTypeCss, _timingCssMSec);
						WriteContentMetric(writer, _countContentTypeFlash, _timingFlashMSec);
						WriteContentMetric(writer, _countContentTypeFont, _timingFontMSec);
						WriteContentMetric(writer, _countContentTypeHtml, _timingHtmlMSec);
						WriteContentMetric(writer, _countContentTypeImage, _timingImageMSec);
						WriteContentMetric(writer, _countContentTypeMedia, _timingMediaMSec);
						WriteContentMetric(writer, _countContentTypeOther, _timingOtherMSec);
						WriteContentMetric(writer, _countContentTypeScript, _timingScriptMSec);
						WriteContentMetric(writer, _countContentTypeXml, _timingXmlMSec);
					}
				}
			}
			// Closes the record with the shared end-of-record marker, which Read consumes through
			// ReadEndOfRecord.
			BinaryFileUtility.WriteEndOfRecord(writer);
		}
		/// <summary>
		/// Reads a record produced by the binary Write. base.Read must run first because it
		/// supplies the Version that gates every later field. Marking the instance as
		/// version-serialized makes Equals compare base data.
		/// </summary>
		public override void Read(BinaryReader reader)
		{
			_isVersionSerialized = true;
			base.Read(reader);
			_countRedirections = reader.ReadByte();
			// Image and script counts are read as signed shorts straight into the fields, so a
			// negative stored value is kept as it is rather than clamped by the property setter.
			_countContentTypeImage = reader.ReadInt16();
			_countContentTypeScript = reader.ReadInt16();
			_countContentTypeHtml = reader.ReadByte();
			_countContentTypeCss = reader.ReadByte();
			_countContentTypeXml = reader.ReadByte();
			_countContentTypeFlash = reader.ReadByte();
			_countContentTypeMedia = reader.ReadByte();
			_countContentTypeOther = reader.ReadByte();
			byte v = Version;
			// Fields missing from older versions are reset before the gated reads, so values left
			// from an earlier use of this object cannot survive the read of a version-1 or
			// version-2 record.
			_countCached = 0;
			_countContentTypeFont = 0;
			_countBytesCss = null;
			_countBytesFlash = null;
			_countBytesFont = null;
			_countBytesHtml = null;
			_countBytesImage = null;
			_countBytesMedia = null;
			_countBytesOther = null;
			_countBytesScript = null;
			_countBytesXml = null;
			_timingCssMSec = null;
			_timingFlashMSec = null;
			_timingFontMSec = null;
			_timingHtmlMSec = null;
			_timingImageMSec = null;
			_timingMediaMSec = null;
			_timingOtherMSec = null;
			_timingScriptMSec = null;
			_timingXmlMSec = null;
			if (v > 1)
			{
				_countCached = reader.ReadByte();
				if (v > 2)
				{
					_countContentTypeFont = reader.ReadByte();
					// Each call reads four bytes only when the matching count, just read, is
					// positive. Example: version 4 with CSS 2, image 5 and the rest zero reads CSS
					// bytes and image bytes, then CSS timing and image timing, 16 bytes after the
					// font count.
					ReadContentMetric(reader, _countContentTypeCss, ref _countBytesCss);
					ReadContentMetric(reader, _countContentTypeFlash, ref _countBytesFlash);
					ReadContentMetric(reader, _countContentTypeFont, ref _countBytesFont);
					ReadContentMetric(reader, _countContentTypeHtml, ref _countBytesHtml);
					ReadContentMetric(reader, _countContentTypeImage, ref _countBytesImage);
					ReadContentMetric(reader, _countContentTypeMedia, ref _countBytesMedia);
					ReadContentMetric(reader, _countContentTypeOther, ref _countBytesOther);
					ReadContentMetric(reader, _countContentTypeScript, ref _countBytesScript);
					ReadContentMetric(reader, _countContentTypeXml, ref _countBytesXml);
					if (v > 3)
					{
						ReadContentMetric(reader, _countContentTypeCss, ref _timingCssMSec);
						ReadContentMetric(reader, _countContentTypeFlash, ref _timingFlashMSec);
						ReadContentMetric(reader, _countContentTypeFont, ref _timingFontMSec);
						ReadContentMetric(reader, _countContentTypeHtml, ref _timingHtmlMSec);
						ReadContentMetric(reader, _countContentTypeImage, ref _timingImageMSec);
						ReadContentMetric(reader, _countContentTypeMedia, ref _timingMediaMSec);
						ReadContentMetric(reader, _countContentTypeOther, ref _timingOtherMSec);
						ReadContentMetric(reader, _countContentTypeScript, ref _timingScriptMSec);
						ReadContentMetric(reader, _countContentTypeXml, ref _timingXmlMSec);
					}
				}
			}
			// Consumes the end-of-record marker that Write emitted, so the reader is positioned at
			// the next record.
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		#endregion

		#region JSON Serialization/Deserialization

		/// <summary>
		/// Builds a positional JSON array that starts with the version and holds the same fields as
		/// the binary form. Unlike binary, every total is present whatever the counts, and null
		/// totals are written as 0.
		/// </summary>
		public void Write(out JsonObject writer)
		{
			List<JsonObject> values = new List<JsonObject>(JsonSize);
			byte v = Version;
			values.Add(new JsonObject(v));
			values.Add(new JsonObject(_countRedirections));
			values.Add(new JsonObject(_countContentTypeImage));
			values.Add(new JsonObject(_countContentTypeScript));
			values.Add(new JsonObject(_countContentTypeHtml));
			values.Add(new JsonObject(_countContentTypeCss));
			values.Add(new JsonObject(_countContentTypeXml));
			values.Add(new JsonObject(_countContentTypeFlash));
			values.Add(new JsonObject(_countContentTypeMedia));
			values.Add(new JsonObject(_countContentTypeOther));
			if (v > 1)
			{
				values.Add(new JsonObject(_countCached));
				if (v > 2)
				{
					values.Add(new JsonObject(_countContentTypeFont));
					// Writing 0 for null keeps positions fixed, and Read maps 0 back to null
					// through ReadContentMetric.
					values.Add(new JsonObject(_countBytesCss ?? 0));
					values.Add(new JsonObject(_countBytesFlash ?? 0));
					values.Add(new JsonObject(_countBytesFont ?? 0));
					values.Add(new JsonObject(_countBytesHtml ?? 0));
					values.Add(new JsonObject(_countBytesImage ?? 0));
					values.Add(new JsonObject(_countBytesMedia ?? 0));
					values.Add(new JsonObject(_countBytesOther ?? 0));
					values.Add(new JsonObject(_countBytesScript ?? 0));
					values.Add(new JsonObject(_countBytesXml ?? 0));
					if (v > 3)
					{
						values.Add(new JsonObject(_timingCssMSec ?? 0));
						values.Add(new JsonObject(_timingFlashMSec ?? 0));
						values.Add(new JsonObject(_timingFontMSec ?? 0));
						values.Add(new JsonObject(_timingHtmlMSec ?? 0));
						values.Add(new JsonObject(_timingImageMSec ?? 0));
						values.Add(new JsonObject(_timingMediaMSec ?? 0));
						values.Add(new JsonObject(_timingOtherMSec ?? 0));
						values.Add(new JsonObject(_timingScriptMSec ?? 0));
						values.Add(new JsonObject(_timingXmlMSec ?? 0));
					}
				}
			}
			writer = new JsonObject(values);
		}
		/// <summary>
		/// Reads the positional array form. A minimum length of 10 is checked before the version is
		/// read, because the version decides the second length check through JsonSize.
		/// </summary>
		public void Read(JsonObject reader)
		{
			_isVersionSerialized = true;
			reader.ValidateArray(JsonSizeV1);
			IList<JsonObject> array = reader.ArrayObject;
			int i = 0;
			// Version must be assigned before JsonSize is used on the next line, because JsonSize
			// reads it.
			Version = (byte) array[i++].IntegerObject;
			reader.ValidateArray(JsonSize);
			_countRedirections = (byte) array[i++].IntegerObject;
			// Explicit casts in an unchecked context keep only the low bits, so an out-of-range
			// value wraps rather than clamps. For example, 300 becomes 44 as a byte, and a
			// negative image count is stored unchanged.
			_countContentTypeImage = (short) array[i++].IntegerObject;
			_countContentTypeScript = (short) array[i++].IntegerObject;
			_countContentTypeHtml = (byte) array[i++].IntegerObject;
			_countContentTypeCss = (byte) array[i++].IntegerObject;
			_countContentTypeXml = (byte) array[i++].IntegerObject;
			_countContentTypeFlash = (byte) array[i++].IntegerObject;
			_countContentTypeMedia = (byte) array[i++].IntegerObject;
			_countContentTypeOther = (byte) array[i++].IntegerObject;
			byte v = Version;
			// As in the binary reader, fields absent from older versions are reset first so that a
			// version-1 array leaves cached, font, byte and timing values at zero or null.
			_countCached = 0;
			_countContentTypeFont = 0;
			_countBytesCss = null;
			_countBytesFlash = null;
			_countBytesFont = null;
			_countBytesHtml = null;
			_countBytesImage = null;
			_countBytesMedia = null;
			_countBytesOther = null;
			_countBytesScript = null;
			_countBytesXml = null;
			_timingCssMSec = null;
			_timingFlashMSec = null;
			_timingFontMSec = null;
			_timingHtmlMSec = null;
			_timingImageMSec = null;
			_timingMediaMSec = null;
			_timingOtherMSec = null;
			_timingScriptMSec = null;
			_timingXmlMSec = null;
			if (v > 1)
			{
				_countCached = (byte)array[i++].IntegerObject;
				if (v > 2)
				{
					_countContentTypeFont = (byte)array[i++].IntegerObject;
					// Array order for totals is alphabetical by type, matching the writer. Each
					// element goes through ReadContentMetric, so 0 becomes null.
					_countBytesCss = ReadContentMetric(array[i++]);
					_countBytesFlash = ReadContentMetric(array[i++]);
					_countBytesFont = ReadContentMetric(array[i++]);
					_countBytesHtml = ReadContentMetric(array[i++]);
					_countBytesImage = ReadContentMetric(array[i++]);
					_countBytesMedia = ReadContentMetric(array[i++]);
					_countBytesOther = ReadContentMetric(array[i++]);
					_countBytesScript = ReadContentMetric(array[i++]);
					_countBytesXml = ReadContentMetric(array[i++]);
					if (v > 3)
					{
						_timingCssMSec = ReadContentMetric(array[i++]);
						_timingFlashMSec = ReadContentMetric(array[i++]);
						_timingFontMSec = ReadContentMetric(array[i++]);
						_timingHtmlMSec = ReadContentMetric(array[i++]);
						_timingImageMSec = ReadContentMetric(array[i++]);
						_timingMediaMSec = ReadContentMetric(array[i++]);
						_timingOtherMSec = ReadContentMetric(array[i++]);
						_timingScriptMSec = ReadContentMetric(array[i++]);
						_timingXmlMSec = ReadContentMetric(array[i++]);
					}
				}
			}
		}

		#endregion

		#region JSON Read/Write

		/// <summary>
		/// Writes the keyed form. Counter holds Cached and Redirections when they are positive,
		/// plus a ContentType map of counts. Byte, then Response, then ContentType holds byte
		/// totals, and Timing, then ContentType holds timings. No version is written, and
		/// content-type sections are created only when HasContentTypes is true.
		/// </summary>
		public override void Write(IDictionary<string, JsonObject> writer)
		{
			IDictionary<string, JsonObject> d = JsonObject.GetJsonDictionaryForWriting(writer, "Counter");
			if (0 < _countCached)
			{
				d[JsonSubKeyCached] = new JsonObject(_countCached);
			}
			if (0 < _countRedirections)
			{
				d[JsonSubKeyRedirections] = new JsonObject(_countRedirections);
			}
			if (HasContentTypes)
			{
				IDictionary<string, JsonObject> dc = JsonObject.GetJsonDictionaryForWriting(d, JsonKeyContentType);
				// The byte section hangs off the root writer, not off the Counter dictionary, so
				// Counter, Byte and Timing are siblings.
				IDictionary<string, JsonObject> dcb = JsonObject.GetJsonDictionaryForWriting(JsonObject.GetJsonDictionaryForWriting(writer, "Byte"),"Response");
				IDictionary<string, JsonObject> dbc = JsonObject.GetJsonDictionaryForWriting(dcb, JsonKeyContentType);
				// Each call writes the count and, when present, the byte total under the same type
				// key. A null total is left out rather than written as 0, so a reader can tell
				// absent from zero.
				WriteJsonDictContentType(JsonSubKeyContentTypeImage, _countContentTypeImage, _countBytesImage, dbc, dc);
				WriteJsonDictContentType(JsonSubKeyContentTypeScript, _countContentTypeScript, _countBytesScript, dbc, dc);
				WriteJsonDictContentType(JsonSubKeyContentTypeHtml, _countContentTypeHtml, _countBytesHtml, dbc, dc);
				WriteJsonDictContentType(JsonSubKeyContentTypeCss, _countContentTypeCss, _countBytesCss, dbc, dc);
				WriteJsonDictContentType(JsonSubKeyContentTypeXml, _countContentTypeXml, _countBytesXml, dbc, dc);
				WriteJsonDictContentType(JsonSubKeyContentTypeFlash, _countContentTypeFlash, _countBytesFlash, dbc, dc);
				WriteJsonDictContentType(JsonSubKeyContentTypeMedia, _countContentTypeMedia, _countBytesMedia, dbc, dc);
				WriteJsonDictContentType(JsonSubKeyContentTypeFont, _countContentTypeFont, _countBytesFont, dbc, dc);
				WriteJsonDictContentType(JsonSubKeyContentTypeOther, _countContentTypeOther, _countBytesOther, dbc, dc);
				// The timing calls pass no counter dictionary, because the counts were already
				// written in the byte pass above.
				IDictionary<string, JsonObject> dct = JsonObject.GetJsonDictionaryForWriting(JsonObject.GetJsonDictionaryForWriting(writer, "Timing"), JsonKeyContentType);
				WriteJsonDictContentType(JsonSubKeyContentTypeImage, _countContentTypeImage, _timingImageMSec, dct);
				WriteJsonDictContentType(JsonSubKeyContentTypeScript, _countContentTypeScript, _timingScriptMSec, dct);
				WriteJsonDictContentType(JsonSubKeyContentTypeHtml, _countContentTypeHtml, _timingHtmlMSec, dct);
				WriteJsonDictContentType(JsonSubKeyContentTypeCss, _countContentTypeCss, _timingCssMSec, dct);
				WriteJsonDictContentType(JsonSubKeyContentTypeXml, _countContentTypeXml, _timingXmlMSec, dct);
				WriteJsonDictContentType(JsonSubKeyContentTypeFlash, _countContentTypeFlash, _timingFlashMSec, dct);
				WriteJsonDictContentType(JsonSubKeyContentTypeMedia, _countContentTypeMedia, _timingMediaMSec, dct);
				WriteJsonDictContentType(JsonSubKeyContentTypeFont, _countContentTypeFont, _timingFontMSec, dct);
				WriteJsonDictContentType(JsonSubKeyContentTypeOther, _countContentTypeOther, _timingOtherMSec, dct);
			}
		}
		/// <summary>
		/// Skips any type with a non-positive count, so totals of unused types never appear. Byte
		/// counts widen to short implicitly. The counter target is optional, and the data value is
		/// written only when it has a value.
		/// </summary>
		private void WriteJsonDictContentType(string contentTypeKey, short countContentType, uint? contentTypeData, IDictionary<string, JsonObject> dictContentTypeData, IDictionary<string, JsonObject> dictCounterContentType = null)
		{
			if (0 >= countContentType)
				return;
			if (dictCounterContentType != null)
			{
				dictCounterContentType[contentTypeKey] = new JsonObject(countContentType);
			}
			if (contentTypeData.HasValue)
			{
				dictContentTypeData[contentTypeKey] = new JsonObject(contentTypeData.Value);
			}
		}
		/// <summary>
		/// Clear runs first so keys missing from the input leave fields at zero or null. Clear also
		/// resets _isVersionSerialized, so Equals afterwards ignores base data. The three helpers
		/// fill disjoint fields, so their order does not matter.
		/// </summary>
		public override void Read(IDictionary<string, JsonObject> reader)
		{
			Clear();
			ReadCounters(reader);
			ReadCountBytes(reader);
			ReadTimings(reader);
		}
		/// <summary>
		/// Walks Byte, then Response, then ContentType, and each level may be missing. A key is
		/// used only when its value is an integer, and it is passed through
		/// MathUtility.ValidateUInt with bounds 0 and uint.MaxValue. Totals are read even for types
		/// whose count is zero.
		/// </summary>
		private void ReadCountBytes(IDictionary<string, JsonObject> reader)
		{
			IDictionary<string, JsonObject> dict;
			JsonObject jsonValue;
			IDictionary<string, JsonObject> d = JsonObject.GetJsonDictionaryForReading(reader, "Byte");
			if (d != null)
			{
				IDictionary<string, JsonObject> dr = JsonObject.GetJsonDictionaryForReading(d, "Response");
				if (dr != null)
				{
					dict = JsonObject.GetJsonDictionaryForReading(dr, JsonKeyContentType);
					if (dict != null)
					{
						if (dict.TryGetValue(JsonSubKeyContentTypeCss, out jsonValue) &&
						    jsonValue.IsInteger)
						{
							_countBytesCss = MathUtility.ValidateUInt(jsonValue.IntegerObject, uint.MaxValue, 0);
						}
						if (dict.TryGetValue(JsonSubKeyContentTypeFlash, out jsonValue) &&
						    jsonValue.IsInteger)
						{
							_countBytesFlash = MathUtility.ValidateUInt(jsonValue.IntegerObject, uint.MaxValue, 0);
						}
						if (dict.TryGetValue(JsonSubKeyContentTypeFont, out jsonValue) &&
						    jsonValue.IsInteger)
						{
							_countBytesFont = MathUtility.ValidateUInt(jsonValue.IntegerObject, uint.MaxValue, 0);
						}
						if (dict.TryGetValue(JsonSubKeyContentTypeHtml, out jsonValue) &&
						    jsonValue.IsInteger)
						{
							_countBytesHtml = MathUtility.ValidateUInt(jsonValue.IntegerObject, uint.MaxValue, 0);
						}
						if (dict.TryGetValue(JsonSubKeyContentTypeImage, out jsonValue) &&
						    jsonValue.IsInteger)
						{
							_countBytesImage = MathUtility.ValidateUInt(jsonValue.IntegerObject, uint.MaxValue, 0);
						}
						if (dict.TryGetValue(JsonSubKeyContentTypeMedia, out jsonValue) &&
						    jsonValue.IsInteger)
						{
							_countBytesMedia = MathUtility.ValidateUInt(jsonValue.IntegerObject, uint.MaxValue, 0);
						}
						if (dict.TryGetValue(JsonSubKeyContentTypeOther, out jsonValue) &&
						    jsonValue.IsInteger)
						{
							_countBytesOther = MathUtility.ValidateUInt(jsonValue.IntegerObject, uint.MaxValue, 0);
						}
						if (dict.TryGetValue(JsonSubKeyContentTypeScript, out jsonValue) &&
						    jsonValue.IsInteger)
						{
							_countBytesScript = MathUtility.ValidateUInt(jsonValue.IntegerObject, uint.MaxValue, 0);
						}
						if (dict.TryGetValue(JsonSubKeyContentTypeXml, out jsonValue) &&
						    jsonValue.IsInteger)
						{
							_countBytesXml = MathUtility.ValidateUInt(jsonValue.IntegerObject, uint.MaxValue, 0);
						}
					}
				}
			}
		}
		/// <summary>
		/// Walks Timing, then ContentType, under the same rules as ReadCountBytes: missing levels
		/// end the read, non-integer values are skipped, and each value is bounded by ValidateUInt.
		/// </summary>
		private void ReadTimings(IDictionary<string, JsonObject> reader)
		{
			JsonObject jsonValue;
			IDictionary<string, JsonObject> d = JsonObject.GetJsonDictionaryForReading(reader, "Timing");
			if (d != null)
			{
				IDictionary<string, JsonObject> dict = JsonObject.GetJsonDictionaryForReading(d, JsonKeyContentType);
				if (dict != null)
				{
					if (dict.TryGetValue(JsonSubKeyContentTypeCss, out jsonValue) &&
					    jsonValue.IsInteger)
					{
						_timingCssMSec = MathUtility.ValidateUInt(jsonValue.IntegerObject, uint.MaxValue, 0);
					}
					if (dict.TryGetValue(JsonSubKeyContentTypeFlash, out jsonValue) &&
					    jsonValue.IsInteger)
					{
						_timingFlashMSec = MathUtility.ValidateUInt(jsonValue.IntegerObject, uint.MaxValue, 0);
					}
					if (dict.TryGetValue(JsonSubKeyContentTypeFont, out jsonValue) &&
					    jsonValue.IsInteger)
					{
						_timingFontMSec = MathUtility.ValidateUInt(jsonValue.IntegerObject, uint.MaxValue, 0);
					}
					if (dict.TryGetValue(JsonSubKeyContentTypeHtml, out jsonValue) &&
					    jsonValue.IsInteger)
					{
						_timingHtmlMSec = MathUtility.ValidateUInt(jsonValue.IntegerObject, uint.MaxValue, 0);
					}
					if (dict.TryGetValue(JsonSubKeyContentTypeImage, out jsonValue) &&
					    jsonValue.IsInteger)
					{
						_timingImageMSec = MathUtility.ValidateUInt(jsonValue.IntegerObject, uint.MaxValue, 0);
					}
					if (dict.TryGetValue(JsonSubKeyContentTypeMedia, out jsonValue) &&
					    jsonValue.IsInteger)
					{
						_timingMediaMSec = MathUtility.ValidateUInt(jsonValue.IntegerObject, uint.MaxValue, 0);
					}
					if (dict.TryGetValue(JsonSubKeyContentTypeOther, out jsonValue) &&
					    jsonValue.IsInteger)
					{
						_timingOtherMSec = MathUtility.ValidateUInt(jsonValue.IntegerObject, uint.MaxValue, 0);
					}
					if (dict.TryGetValue(JsonSubKeyContentTypeScript, out jsonValue) &&
					    jsonValue.IsInteger)
					{
						_timingScriptMSec = MathUtility.ValidateUInt(jsonValue.IntegerObject, uint.MaxValue, 0);
					}
					if (dict.TryGetValue(JsonSubKeyContentTypeXml, out jsonValue) &&
					    jsonValue.IsInteger)
					{
						_timingXmlMSec = MathUtility.ValidateUInt(jsonValue.IntegerObject, uint.MaxValue, 0);
					}
				}
			}
		}
		/// <summary>
		/// Reads Counter values, then its ContentType map. Byte counters are bounded to 0 through
		/// 255 by ValidateByte.
		/// </summary>
		private void ReadCounters(IDictionary<string, JsonObject> reader)
		{
			JsonObject jsonValue;
			IDictionary<string, JsonObject> dict;
			IDictionary<string, JsonObject> d = JsonObject.GetJsonDictionaryForReading(reader, "Counter");
			if (d != null)
			{
				if (d.TryGetValue(JsonSubKeyCached, out jsonValue) &&
				    jsonValue.IsInteger)
				{
					_countCached = MathUtility.ValidateByte(jsonValue.IntegerObject, byte.MaxValue, 0);
				}
				if (d.TryGetValue(JsonSubKeyRedirections, out jsonValue) &&
				    jsonValue.IsInteger)
				{
					_countRedirections = MathUtility.ValidateByte(jsonValue.IntegerObject, byte.MaxValue, 0);
				}
				dict = JsonObject.GetJsonDictionaryForReading(d, JsonKeyContentType);
				if (dict != null)
				{
					if (dict.TryGetValue(JsonSubKeyContentTypeImage, out jsonValue) &&
					    jsonValue.IsInteger)
					{
						// Image and script counts are bounded by the full short range, including
						// negatives. Because the field is assigned directly, the property's
						// negative-to-zero rule is not applied here.
						_countContentTypeImage = MathUtility.ValidateShort(jsonValue.IntegerObject, short.MaxValue, short.MinValue);
					}
					if (dict.TryGetValue(JsonSubKeyContentTypeScript, out jsonValue) &&
					    jsonValue.IsInteger)
					{
						_countContentTypeScript = MathUtility.ValidateShort(jsonValue.IntegerObject, short.MaxValue, short.MinValue);
					}
					if (dict.TryGetValue(JsonSubKeyContentTypeHtml, out jsonValue) &&
					    jsonValue.IsInteger)
					{
						_countContentTypeHtml = MathUtility.ValidateByte(jsonValue.IntegerObject, byte.MaxValue, 0);
					}
					if (dict.TryGetValue(JsonSubKeyContentTypeCss, out jsonValue) &&
					    jsonValue.IsInteger)
					{
						_countContentTypeCss = MathUtility.ValidateByte(jsonValue.IntegerObject, byte.MaxValue, 0);
					}
					if (dict.TryGetValue(JsonSubKeyContentTypeXml, out jsonValue) &&
					    jsonValue.IsInteger)
					{
						_countContentTypeXml = MathUtility.ValidateByte(jsonValue.IntegerObject, byte.MaxValue, 0);
					}
					if (dict.TryGetValue(JsonSubKeyContentTypeFlash, out jsonValue) &&
					    jsonValue.IsInteger)
					{
						_countContentTypeFlash = MathUtility.ValidateByte(jsonValue.IntegerObject, byte.MaxValue, 0);
					}
					if (dict.TryGetValue(JsonSubKeyContentTypeMedia, out jsonValue) &&
					    jsonValue.IsInteger)
					{
						_countContentTypeMedia = MathUtility.ValidateByte(jsonValue.IntegerObject, byte.MaxValue, 0);
					}
					if (dict.TryGetValue(JsonSubKeyContentTypeFont, out jsonValue) &&
					    jsonValue.IsInteger)
					{
						_countContentTypeFont = MathUtility.ValidateByte(jsonValue.IntegerObject, byte.MaxValue, 0);
					}
					if (dict.TryGetValue(JsonSubKeyContentTypeOther, out jsonValue) &&
					    jsonValue.IsInteger)
					{
						_countContentTypeOther = MathUtility.ValidateByte(jsonValue.IntegerObject, byte.MaxValue, 0);
					}
				}
			}
		}

		#endregion

		#region XML Read/Write

		/// <summary>
		/// Writes XML in the same tree as the keyed JSON form: Counter with optional Cached,
		/// Redirections and ContentType children, then Byte, Response, ContentType and Timing,
		/// ContentType under the same parent. No version element is written.
		/// </summary>
		public override void Write(XmlNode parent, XmlDocument document)
		{
			XmlNode n = XmlUtility.GetXmlNodeForWriting(parent, document, "Counter");
			if (0 < _countCached)
			{
				XmlUtility.GetXmlNodeForWritingValue(n, document, JsonSubKeyCached, _countCached);
			}
			if (0 < _countRedirections)
			{
				XmlUtility.GetXmlNodeForWritingValue(n, document, JsonSubKeyRedirections, _countRedirections);
			}
			if (HasContentTypes)
			{
				// The ContentType node under Counter is created only when some count is positive,
				// then passed to WriteXmlByteCounters so counts and byte totals are written in one
				// pass.
				XmlNode cn = XmlUtility.GetXmlNodeForWriting(n, document, JsonKeyContentType, false);
				WriteXmlByteCounters(parent, document, cn);
				WriteXmlTimings(parent, document);
			}
		}
		/// <summary>
		/// For each type with a positive count, writes the count under the counter node and, if
		/// present, the byte total under Byte, Response, ContentType. Null totals produce no
		/// element.
		/// </summary>
		private void WriteXmlByteCounters(XmlNode parent, XmlDocument document, XmlNode nodeContentType)
		{
			XmlNode nb = XmlUtility.GetXmlNodeForWriting(parent, document, "Byte");
			XmlNode nbr = XmlUtility.GetXmlNodeForWriting(nb, document, "Response");
			XmlNode nbrc = XmlUtility.GetXmlNodeForWriting(nbr, document, JsonKeyContentType, false);
			if (0 < _countContentTypeImage)
			{
				XmlUtility.GetXmlNodeForWritingValue(nodeContentType, document, JsonSubKeyContentTypeImage, _countContentTypeImage);
				if (_countBytesImage.HasValue)
				{
					XmlUtility.GetXmlNodeForWritingValue(nbrc, document, JsonSubKeyContentTypeImage, _countBytesImage.Value);
				}
			}
			if (0 < _countContentTypeScript)
			{
				XmlUtility.GetXmlNodeForWritingValue(nodeContentType, document, JsonSubKeyContentTypeScript, _countContentTypeScript);
				if (_countBytesScript.HasValue)
				{
					XmlUtility.GetXmlNodeForWritingValue(nbrc, document, JsonSubKeyContentTypeScript, _countBytesScript.Value);
				}
			}
			if (0 < _countContentTypeHtml)
			{
				XmlUtility.GetXmlNodeForWritingValue(nodeContentType, document, JsonSubKeyContentTypeHtml, _countContentTypeHtml);
				if (_countBytesHtml.HasValue)
				{
					XmlUtility.GetXmlNodeForWritingValue(nbrc, document, JsonSubKeyContentTypeHtml, _countBytesHtml.Value);
				}
			}
			if (0 < _countContentTypeCss)
			{
				XmlUtility.GetXmlNodeForWritingValue(nodeContentType, document, JsonSubKeyContentTypeCss, _countContentTypeCss);
				if (_countBytesCss.HasValue)
				{
					XmlUtility.GetXmlNodeForWritingValue(nbrc, document, JsonSubKeyContentTypeCss, _countBytesCss.Value);
				}
			}
			if (0 < _countContentTypeXml)
			{
				XmlUtility.GetXmlNodeForWritingValue(nodeContentType, document, JsonSubKeyContentTypeXml, _countContentTypeXml);
				if (_countBytesXml.HasValue)
				{
					XmlUtility.GetXmlNodeForWritingValue(nbrc, document, JsonSubKeyContentTypeXml, _countBytesXml.Value);
				}
			}
			if (0 < _countContentTypeFlash)
			{
				XmlUtility.GetXmlNodeForWritingValue(nodeContentType, document, JsonSubKeyContentTypeFlash, _countContentTypeFlash);
				if (_countBytesFlash.HasValue)
				{
					XmlUtility.GetXmlNodeForWritingValue(nbrc, document, JsonSubKeyContentTypeFlash, _countBytesFlash.Value);
				}
			}
			if (0 < _countContentTypeMedia)
			{
				XmlUtility.GetXmlNodeForWritingValue(nodeContentType, document, JsonSubKeyContentTypeMedia, _countContentTypeMedia);
				if (_countBytesMedia.HasValue)
				{
					XmlUtility.GetXmlNodeForWritingValue(nbrc, document, JsonSubKeyContentTypeMedia, _countBytesMedia.Value);
				}
			}
			if (0 < _countContentTypeFont)
			{
				XmlUtility.GetXmlNodeForWritingValue(nodeContentType, document, JsonSubKeyContentTypeFont, _countContentTypeFont);
				if (_countBytesFont.HasValue)
				{
					XmlUtility.GetXmlNodeForWritingValue(nbrc, document, JsonSubKeyContentTypeFont, _countBytesFont.Value);
				}
			}
			if (0 < _countContentTypeOther)
			{
				XmlUtility.GetXmlNodeForWritingValue(nodeContentType, document, JsonSubKeyContentTypeOther, _countContentTypeOther);
				if (_countBytesOther.HasValue)
				{
					XmlUtility.GetXmlNodeForWritingValue(nbrc, document, JsonSubKeyContentTypeOther, _countBytesOther.Value);
				}
			}
		}
		/// <summary>
		/// Writes timings only for types with a positive count and a non-null timing. Each value
		/// goes under Timing, then ContentType, below the parent node, not under Counter.
		/// </summary>
		private void WriteXmlTimings(XmlNode parent, XmlDocument document)
		{
			XmlNode nt = XmlUtility.GetXmlNodeForWriting(XmlUtility.GetXmlNodeForWriting(parent, document, "Timing"), document, JsonKeyContentType);
			if (0 < _countContentTypeImage &&
			    _timingImageMSec.HasValue)
			{
				XmlUtility.GetXmlNodeForWritingValue(nt, document, JsonSubKeyContentTypeImage, _timingImageMSec.Value);
			}
			if (0 < _countContentTypeScript &&
			    _timingScriptMSec.HasValue)
			{
				XmlUtility.GetXmlNodeForWritingValue(nt, document, JsonSubKeyContentTypeScript, _timingScriptMSec.Value);
			}
			if (0 < _countContentTypeHtml &&
			    _timingHtmlMSec.HasValue)
			{
				XmlUtility.GetXmlNodeForWritingValue(nt, document, JsonSubKeyContentTypeHtml, _timingHtmlMSec.Value);
			}
			if (0 < _countContentTypeCss &&
			    _timingCssMSec.HasValue)
			{
				XmlUtility.GetXmlNodeForWritingValue(nt, document, JsonSubKeyContentTypeCss, _timingCssMSec.Value);
			}
			if (0 < _countContentTypeXml &&
			    _timingXmlMSec.HasValue)
			{
				XmlUtility.GetXmlNodeForWritingValue(nt, document, JsonSubKeyContentTypeXml, _timingXmlMSec.Value);
			}
			if (0 < _countContentTypeFlash &&
			    _timingFlashMSec.HasValue)
			{
				XmlUtility.GetXmlNodeForWritingValue(nt, document, JsonSubKeyContentTypeFlash, _timingFlashMSec.Value);
			}
			if (0 < _countContentTypeMedia &&
			    _timingMediaMSec.HasValue)
			{
				XmlUtility.GetXmlNodeForWritingValue(nt, document, JsonSubKeyContentTypeMedia, _timingMediaMSec.Value);
			}
			if (0 < _countContentTypeFont &&
			    _timingFontMSec.HasValue)
			{
				XmlUtility.GetXmlNodeForWritingValue(nt, document, JsonSubKeyContentTypeFont, _timingFontMSec.Value);
			}
			if (0 < _countContentTypeOther &&
			    _timingOtherMSec.HasValue)
			{
				XmlUtility.GetXmlNodeForWritingValue(nt, document, JsonSubKeyContentTypeOther, _timingOtherMSec.Value);
			}
		}
		/// <summary>
		/// Reads the XML tree written above. Clear runs first, so absent elements leave zero or
		/// null values and the version-serialized flag stays false.
		/// </summary>
		public override void Read(XmlNode parent)
		{
			Clear();
			XmlNode n;
			XmlNode nc = XmlUtility.GetXmlNodeForReading(parent, "Counter");
			if (nc != null)
			{
				n = XmlUtility.GetXmlNodeForReading(nc, JsonSubKeyCached);
				if (n != null)
				{
					_countCached = XmlUtility.GetXmlNodeByte(n);
				}
				n = XmlUtility.GetXmlNodeForReading(nc, JsonSubKeyRedirections);
				if (n != null)
				{
					_countRedirections = XmlUtility.GetXmlNodeByte(n);
				}
				XmlNode nct = XmlUtility.GetXmlNodeForReading(nc, JsonKeyContentType);
				if (nct != null)
				{
					n = XmlUtility.GetXmlNodeForReading(nct, JsonSubKeyContentTypeImage);
					if (n != null)
					{
						// Image and script counts are read as shorts straight into the fields, so
						// the property setter's negative-to-zero rule is not applied.
						_countContentTypeImage = XmlUtility.GetXmlNodeShort(n);
					}
					n = XmlUtility.GetXmlNodeForReading(nct, JsonSubKeyContentTypeScript);
					if (n != null)
					{
						_countContentTypeScript = XmlUtility.GetXmlNodeShort(n);
					}
					n = XmlUtility.GetXmlNodeForReading(nct, JsonSubKeyContentTypeHtml);
					if (n != null)
					{
						_countContentTypeHtml = XmlUtility.GetXmlNodeByte(n);
					}
					n = XmlUtility.GetXmlNodeForReading(nct, JsonSubKeyContentTypeCss);
					if (n != null)
					{
						_countContentTypeCss = XmlUtility.GetXmlNodeByte(n);
					}
					n = XmlUtility.GetXmlNodeForReading(nct, JsonSubKeyContentTypeXml);
					if (n != null)
					{
						_countContentTypeXml = XmlUtility.GetXmlNodeByte(n);
					}
					n = XmlUtility.GetXmlNodeForReading(nct, JsonSubKeyContentTypeFlash);
					if (n != null)
					{
						_countContentTypeFlash = XmlUtility.GetXmlNodeByte(n);
					}
					n = XmlUtility.GetXmlNodeForReading(nct, JsonSubKeyContentTypeMedia);
					if (n != null)
					{
						_countContentTypeMedia = XmlUtility.GetXmlNodeByte(n);
					}
					n = XmlUtility.GetXmlNodeForReading(nct, JsonSubKeyContentTypeFont);
					if (n != null)
					{
						_countContentTypeFont = XmlUtility.GetXmlNodeByte(n);
					}
					n = XmlUtility.GetXmlNodeForReading(nct, JsonSubKeyContentTypeOther);
					if (n != null)
					{
						_countContentTypeOther = XmlUtility.GetXmlNodeByte(n);
					}
				}
			}
			// Byte totals and timings are read even when the Counter node is missing, because they
			// sit under separate top-level elements.
			ReadByteCounters(parent);
			ReadXmlTimings(parent);
		}
		/// <summary>
		/// Each level (Byte, Response, ContentType, type) is optional. Found values overwrite the
		/// nulls that Clear left, whatever the matching count.
		/// </summary>
		private void ReadByteCounters(XmlNode parent)
		{
			XmlNode nb = XmlUtility.GetXmlNodeForReading(parent, "Byte");
			if (nb != null)
			{
				XmlNode nbr = XmlUtility.GetXmlNodeForReading(nb, "Response");
				if (nbr != null)
				{
					XmlNode nc = XmlUtility.GetXmlNodeForReading(nbr, JsonKeyContentType);
					if (nc != null)
					{
						XmlNode n = XmlUtility.GetXmlNodeForReading(nc, JsonSubKeyContentTypeImage);
						if (n != null)
						{
							_countBytesImage = XmlUtility.GetXmlNodeUInt(n);
						}
						n = XmlUtility.GetXmlNodeForReading(nc, JsonSubKeyContentTypeScript);
						if (n != null)
						{
							_countBytesScript = XmlUtility.GetXmlNodeUInt(n);
						}
						n = XmlUtility.GetXmlNodeForReading(nc, JsonSubKeyContentTypeHtml);
						if (n != null)
						{
							_countBytesHtml = XmlUtility.GetXmlNodeUInt(n);
						}
						n = XmlUtility.GetXmlNodeForReading(nc, JsonSubKeyContentTypeCss);
						if (n != null)
						{
							_countBytesCss = XmlUtility.GetXmlNodeUInt(n);
						}
						n = XmlUtility.GetXmlNodeForReading(nc, JsonSubKeyContentTypeXml);
						if (n != null)
						{
							_countBytesXml = XmlUtility.GetXmlNodeUInt(n);
						}
						n = XmlUtility.GetXmlNodeForReading(nc, JsonSubKeyContentTypeFlash);
						if (n != null)
						{
							_countBytesFlash = XmlUtility.GetXmlNodeUInt(n);
						}
						n = XmlUtility.GetXmlNodeForReading(nc, JsonSubKeyContentTypeMedia);
						if (n != null)
						{
							_countBytesMedia = XmlUtility.GetXmlNodeUInt(n);
						}
						n = XmlUtility.GetXmlNodeForReading(nc, JsonSubKeyContentTypeFont);
						if (n != null)
						{
							_countBytesFont = XmlUtility.GetXmlNodeUInt(n);
						}
						n = XmlUtility.GetXmlNodeForReading(nc, JsonSubKeyContentTypeOther);
						if (n != null)
						{
							_countBytesOther = XmlUtility.GetXmlNodeUInt(n);
						}
					}
				}
			}
		}
		/// <summary>
		/// Returns early when the Timing or ContentType element is missing, leaving every timing
		/// null. Otherwise it reads each type element that is present.
		/// </summary>
		private void ReadXmlTimings(XmlNode parent)
		{
			XmlNode nt = XmlUtility.GetXmlNodeForReading(parent, "Timing");
			if (nt == null) return;
			XmlNode nc = XmlUtility.GetXmlNodeForReading(nt, JsonKeyContentType);
			if (nc == null) return;
			XmlNode n = XmlUtility.GetXmlNodeForReading(nc, JsonSubKeyContentTypeImage);
			if (n != null)
			{
				_timingImageMSec = XmlUtility.GetXmlNodeUInt(n);
			}
			n = XmlUtility.GetXmlNodeForReading(nc, JsonSubKeyContentTypeScript);
			if (n != null)
			{
				_timingScriptMSec = XmlUtility.GetXmlNodeUInt(n);
			}
			n = XmlUtility.GetXmlNodeForReading(nc, JsonSubKeyContentTypeHtml);
			if (n != null)
			{
				_timingHtmlMSec = XmlUtility.GetXmlNodeUInt(n);
			}
			n = XmlUtility.GetXmlNodeForReading(nc, JsonSubKeyContentTypeCss);
			if (n != null)
			{
				_timingCssMSec = XmlUtility.GetXmlNodeUInt(n);
			}
			n = XmlUtility.GetXmlNodeForReading(nc, JsonSubKeyContentTypeXml);
			if (n != null)
			{
				_timingXmlMSec = XmlUtility.GetXmlNodeUInt(n);
			}
			n = XmlUtility.GetXmlNodeForReading(nc, JsonSubKeyContentTypeFlash);
			if (n != null)
			{
				_timingFlashMSec = XmlUtility.GetXmlNodeUInt(n);
			}
			n = XmlUtility.GetXmlNodeForReading(nc, JsonSubKeyContentTypeMedia);
			if (n != null)
			{
				_timingMediaMSec = XmlUtility.GetXmlNodeUInt(n);
			}
			n = XmlUtility.GetXmlNodeForReading(nc, JsonSubKeyContentTypeFont);
			if (n != null)
			{
				_timingFontMSec = XmlUtility.GetXmlNodeUInt(n);
			}
			n = XmlUtility.GetXmlNodeForReading(nc, JsonSubKeyContentTypeOther);
			if (n != null)
			{
				_timingOtherMSec = XmlUtility.GetXmlNodeUInt(n);
			}
		}

		#endregion

		#region Monitoring

		/// <summary>
		/// Opens a table and writes one header row of eleven columns. The format argument is not
		/// used. The column order must stay aligned with GetMonitorContent, which emits cells in
		/// the same sequence.
		/// </summary>
		public override string GetMonitorHeader(MonitorFormat format)
		{
			HtmlWriter html = new HtmlWriter();
			html
				.Table()
				.Tr()
				.Th("Count<br/>Redirections")
				.Th("Count<br/>Cached")
				.Th("Count<br/>Images")
				.Th("Count<br/>Scripts")
				.Th("Count<br/>HTML")
				.Th("Count<br/>CSS")
				.Th("Count<br/>XML")
				.Th("Count<br/>Flash")
				.Th("Count<br/>Media")
				.Th("Count<br/>Font")
				.Th("Count<br/>Other");
			html.TrEnd();
			return html.ToString();
		}
		/// <summary>
		/// Emits one row whose cells match the header columns. Redirection and cache counts show a
		/// non-breaking space when zero, and each content-type cell shows the count with its byte
		/// total through GetContentTypeInfo. Timings are not shown.
		/// </summary>
		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter html = new HtmlWriter();
			html
				.Tr()
				.Td(0 < _countRedirections ? _countRedirections.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
				.Td(0 < _countCached ? _countCached.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
				.Td(GetContentTypeInfo(_countContentTypeImage, _countBytesImage))
				.Td(GetContentTypeInfo(_countContentTypeScript, _countBytesScript))
				.Td(GetContentTypeInfo(_countContentTypeHtml, _countBytesHtml))
				.Td(GetContentTypeInfo(_countContentTypeCss, _countBytesCss))
				.Td(GetContentTypeInfo(_countContentTypeXml, _countBytesXml))
				.Td(GetContentTypeInfo(_countContentTypeFlash, _countBytesFlash))
				.Td(GetContentTypeInfo(_countContentTypeMedia, _countBytesMedia))
				.Td(GetContentTypeInfo(_countContentTypeFont, _countBytesFont))
				.Td(GetContentTypeInfo(_countContentTypeOther, _countBytesOther));
			html.TrEnd();
			return html.ToString();
		}

		#endregion

		#region IEquatable<HttpRequestStatsData>

		/// <summary>
		/// Compares every counter, byte total and timing. Base data counts only when this instance
		/// came from a binary or JSON array read. The other instance's flag is not checked, so
		/// a.Equals(b) and b.Equals(a) can differ. A null argument throws when a field of other is
		/// first read.
		/// </summary>
		public bool Equals(HttpRequestStatsData other)
		{
			bool equals = (!_isVersionSerialized || base.Equals(other)) &&
				          _countCached.Equals(other._countCached) &&
				          _countRedirections.Equals(other._countRedirections) &&
				          _countContentTypeImage.Equals(other._countContentTypeImage) &&
				          _countContentTypeScript.Equals(other._countContentTypeScript) &&
				          _countContentTypeHtml.Equals(other._countContentTypeHtml) &&
				          _countContentTypeCss.Equals(other._countContentTypeCss) &&
				          _countContentTypeXml.Equals(other._countContentTypeXml) &&
				          _countContentTypeFlash.Equals(other._countContentTypeFlash) &&
				          _countContentTypeMedia.Equals(other._countContentTypeMedia) &&
				          _countContentTypeFont.Equals(other._countContentTypeFont) &&
				          _countContentTypeOther.Equals(other._countContentTypeOther) &&
				          ObjectUtility.Equals(_countBytesCss, other._countBytesCss) &&
				          ObjectUtility.Equals(_countBytesFlash, other._countBytesFlash) &&
				          ObjectUtility.Equals(_countBytesFont, other._countBytesFont) &&
				          ObjectUtility.Equals(_countBytesHtml, other._countBytesHtml) &&
				          ObjectUtility.Equals(_countBytesImage, other._countBytesImage) &&
				          ObjectUtility.Equals(_countBytesMedia, other._countBytesMedia) &&
				          ObjectUtility.Equals(_countBytesOther, other._countBytesOther) &&
				          ObjectUtility.Equals(_countBytesScript, other._countBytesScript) &&
				          ObjectUtility.Equals(_countBytesXml, other._countBytesXml) &&
				          ObjectUtility.Equals(_timingCssMSec, other._timingCssMSec) &&
				          ObjectUtility.Equals(_timingFlashMSec, other._timingFlashMSec) &&
				          ObjectUtility.Equals(_timingFontMSec, other._timingFontMSec) &&
				          ObjectUtility.Equals(_timingHtmlMSec, other._timingHtmlMSec) &&
				          ObjectUtility.Equals(_timingImageMSec, other._timingImageMSec) &&
				          ObjectUtility.Equals(_timingMediaMSec, other._timingMediaMSec) &&
				          ObjectUtility.Equals(_timingOtherMSec, other._timingOtherMSec) &&
				          ObjectUtility.Equals(_timingScriptMSec, other._timingScriptMSec) &&
				          ObjectUtility.Equals(_timingXmlMSec, other._timingXmlMSec);
			return equals;
		}

		#endregion
		#region Randomize

		/// <summary>
		/// Fills the instance with generated data. Clear runs first so that types skipped below
		/// keep null totals. Byte totals and timings are generated only for types with a positive
		/// count and only when the drawn version allows them, which matches the binary format's own
		/// rules.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA1806")]
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Clear();
			// Version is drawn before the gated sections because v below is read from it. With the
			// default parameter it is always 4.
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			_countRedirections = RandomizeUtility.RandomByte(parameters, RandomizeCountRedirections);
			_countContentTypeImage = RandomizeUtility.RandomShort(parameters, RandomizeCountContentTypeImage);
			_countContentTypeScript = RandomizeUtility.RandomShort(parameters, RandomizeCountContentTypeScript);
			_countContentTypeHtml = RandomizeUtility.RandomByte(parameters, RandomizeCountContentTypeHtml);
			_countContentTypeCss = RandomizeUtility.RandomByte(parameters, RandomizeCountContentTypeCss);
			_countContentTypeXml = RandomizeUtility.RandomByte(parameters, RandomizeCountContentTypeXml);
			_countContentTypeFlash = RandomizeUtility.RandomByte(parameters, RandomizeCountContentTypeFlash);
			_countContentTypeMedia = RandomizeUtility.RandomByte(parameters, RandomizeCountContentTypeMedia);
			_countContentTypeOther = RandomizeUtility.RandomByte(parameters, RandomizeCountContentTypeOther);
			_countContentTypeXml = RandomizeUtility.RandomByte(parameters, RandomizeCountContentTypeXml);
			byte v = Version;
			if (v > 1)
			{
				_countCached = RandomizeUtility.RandomByte(parameters, RandomizeCountCached);
				if (v > 2)
				{
					_countContentTypeFont = RandomizeUtility.RandomByte(parameters, RandomizeCountContentTypeFont);
					// Each total is conditional on a positive count, so a zero font count, which
					// is common given its parameter list, leaves font bytes and timing null.
					if (0 < _countContentTypeCss)
					{
						_countBytesCss = RandomizeUtility.RandomUInt(parameters, RandomizeCountBytesCss);
					}
					if (0 < _countContentTypeFlash)
					{
						_countBytesFlash = RandomizeUtility.RandomUInt(parameters, RandomizeCountBytesFlash);
					}
					if (0 < _countContentTypeFont)
					{
						_countBytesFont = RandomizeUtility.RandomUInt(parameters, RandomizeCountBytesFont);
					}
					if (0 < _countContentTypeHtml)
					{
						_countBytesHtml = RandomizeUtility.RandomUInt(parameters, RandomizeCountBytesHtml);
					}
					if (0 < _countContentTypeImage)
					{
						_countBytesImage = RandomizeUtility.RandomUInt(parameters, RandomizeCountBytesImage);
					}
					if (0 < _countContentTypeMedia)
					{
						_countBytesMedia = RandomizeUtility.RandomUInt(parameters, RandomizeCountBytesMedia);
					}
					if (0 < _countContentTypeOther)
					{
						_countBytesOther = RandomizeUtility.RandomUInt(parameters, RandomizeCountBytesOther);
					}
					if (0 < _countContentTypeScript)
					{
						_countBytesScript = RandomizeUtility.RandomUInt(parameters, RandomizeCountBytesScript);
					}
					if (0 < _countContentTypeXml)
					{
						_countBytesXml = RandomizeUtility.RandomUInt(parameters, RandomizeCountBytesXml);
					}
					if (v > 3)
					{
						if (0 < _countContentTypeCss)
						{
							_timingCssMSec = RandomizeUtility.RandomUInt(parameters, RandomizeTimingCssMSec);
						}
						if (0 < _countContentTypeFlash)
						{
							_timingFlashMSec = RandomizeUtility.RandomUInt(parameters, RandomizeTimingFlashMSec);
						}
						if (0 < _countContentTypeFont)
						{
							_timingFontMSec = RandomizeUtility.RandomUInt(parameters, RandomizeTimingFontMSec);
						}
						if (0 < _countContentTypeHtml)
						{
							_timingHtmlMSec = RandomizeUtility.RandomUInt(parameters, RandomizeTimingHtmlMSec);
						}
						if (0 < _countContentTypeImage)
						{
							_timingImageMSec = RandomizeUtility.RandomUInt(parameters, RandomizeTimingImageMSec);
						}
						if (0 < _countContentTypeMedia)
						{
							_timingMediaMSec = RandomizeUtility.RandomUInt(parameters, RandomizeTimingMediaMSec);
						}
						if (0 < _countContentTypeOther)
						{
							_timingOtherMSec = RandomizeUtility.RandomUInt(parameters, RandomizeTimingOtherMSec);
						}
						if (0 < _countContentTypeScript)
						{
							_timingScriptMSec = RandomizeUtility.RandomUInt(parameters, RandomizeTimingScriptMSec);
						}
						if (0 < _countContentTypeXml)
						{
							_timingXmlMSec = RandomizeUtility.RandomUInt(parameters, RandomizeTimingXmlMSec);
						}
					}
				}
			}
		}

		#endregion
		#region Misc

		/// <summary>
		/// Adds one waterfall entry. Redirects are counted first, capped at 255. A cached entry
		/// raises only the cache counter and stops there, and an entry with no tag type stops after
		/// the redirects. Example: an uncached image with 2 redirects, 5000 bytes and 120 ms, added
		/// to an empty instance, gives redirections 2, image count 1, bytes 5000 and timing 120.
		/// </summary>
		public void Apply(SyntheticNodeWaterfallMetric metric)
		{
			_countRedirections = (byte)Math.Min(255, _countRedirections + metric.CountRedirectUrls);
			if (metric.IsCachedAny)
			{
				_countCached = (byte)Math.Min(255, _countCached + 1);
				return;
			}
			AvailableTagType? tagType = metric.TagType;
			if (!tagType.HasValue)
				return;
			// Bytes and milliseconds are cast to uint before summing, and they are added to the
			// running totals even when the type count has reached its cap.
			uint bytes = (uint)metric.GetTotalBytes();
			uint msec = (uint)metric.LoadTimeMSecNormalizedFull;
			// Any tag type not listed, including ones added to the enum later, falls to the
			// default branch and is counted as Other.
			switch (tagType)
			{
				case AvailableTagType.Image:
					// The count grows only below the type's maximum, so it saturates instead of
					// wrapping. Totals keep growing after saturation.
					if (_countContentTypeImage < short.MaxValue)
					{
						++_countContentTypeImage;
					}
					_countBytesImage = (_countBytesImage ?? 0) + bytes;
					_timingImageMSec = (_timingImageMSec ?? 0) + msec;
					break;
				case AvailableTagType.Script:
					if (_countContentTypeScript < short.MaxValue)
					{
						++_countContentTypeScript;
					}
					_countBytesScript = (_countBytesScript ?? 0) + bytes;
					_timingScriptMSec = (_timingScriptMSec ?? 0) + msec;
					break;
				case AvailableTagType.Html:
					if (_countContentTypeHtml < byte.MaxValue)
					{
						++_countContentTypeHtml;
					}
					_countBytesHtml = (_countBytesHtml ?? 0) + bytes;
					_timingHtmlMSec = (_timingHtmlMSec ?? 0) + msec;
					break;
				case AvailableTagType.Css:
					if (_countContentTypeCss < byte.MaxValue)
					{
						++_countContentTypeCss;
					}
					_countBytesCss = (_countBytesCss ?? 0) + bytes;
					_timingCssMSec = (_timingCssMSec ?? 0) + msec;
					break;
				case AvailableTagType.Xml:
					if (_countContentTypeXml < byte.MaxValue)
					{
						++_countContentTypeXml;
					}
					_countBytesXml = (_countBytesXml ?? 0) + bytes;
					_timingXmlMSec = (_timingXmlMSec ?? 0) + msec;
					break;
				case AvailableTagType.Flash:
					if (_countContentTypeFlash < byte.MaxValue)
					{
						++_countContentTypeFlash;
					}
					_countBytesFlash = (_countBytesFlash ?? 0) + bytes;
					_timingFlashMSec = (_timingFlashMSec ?? 0) + msec;
					break;
				case AvailableTagType.Media:
					if (_countContentTypeMedia < byte.MaxValue)
					{
						++_countContentTypeMedia;
					}
					_countBytesMedia = (_countBytesMedia ?? 0) + bytes;
					_timingMediaMSec = (_timingMediaMSec ?? 0) + msec;
					break;
				case AvailableTagType.Font:
					if (_countContentTypeFont < byte.MaxValue)
					{
						++_countContentTypeFont;
					}
					_countBytesFont = (_countBytesFont ?? 0) + bytes;
					_timingFontMSec = (_timingFontMSec ?? 0) + msec;
					break;
				default:
					if (_countContentTypeOther < byte.MaxValue)
					{
						++_countContentTypeOther;
					}
					_countBytesOther = (_countBytesOther ?? 0) + bytes;
					_timingOtherMSec = (_timingOtherMSec ?? 0) + msec;
					break;
			}
		}
		/// <summary>
		/// Merges another instance into this one. Counters are summed as int, capped with Math.Min
		/// and then cast; for example, 200 plus 100 cached hits gives 255. Totals are added only
		/// when the source has a value, so null plus null stays null and null plus 5 gives 5.
		/// Version and the serialized flag are not changed, and a null argument throws.
		/// </summary>
		public void Apply(HttpRequestStatsData stats)
		{
			_countCached = (byte)Math.Min(255, _countCached + stats._countCached);
			_countRedirections = (byte)Math.Min(255, _countRedirections + stats._countRedirections);
			_countContentTypeImage = (short) Math.Min(32767, _countContentTypeImage + stats._countContentTypeImage);
			_countContentTypeScript = (short) Math.Min(32767, _countContentTypeScript + stats._countContentTypeScript);
			_countContentTypeHtml = (byte)Math.Min(255, _countContentTypeHtml + stats._countContentTypeHtml);
			_countContentTypeCss = (byte)Math.Min(255, _countContentTypeCss + stats._countContentTypeCss);
			_countContentTypeXml = (byte)Math.Min(255, _countContentTypeXml + stats._countContentTypeXml);
			_countContentTypeFlash = (byte)Math.Min(255, _countContentTypeFlash + stats._countContentTypeFlash);
			_countContentTypeMedia = (byte)Math.Min(255, _countContentTypeMedia + stats._countContentTypeMedia);
			_countContentTypeFont = (byte)Math.Min(255, _countContentTypeFont + stats._countContentTypeFont);
			_countContentTypeOther = (byte)Math.Min(255, _countContentTypeOther + stats._countContentTypeOther);
			if (stats._countBytesCss.HasValue)
			{
				_countBytesCss = (_countBytesCss ?? 0) + stats._countBytesCss.Value;
			}
			if (stats._countBytesFlash.HasValue)
			{
				_countBytesFlash = (_countBytesFlash ?? 0) + stats._countBytesFlash.Value;
			}
			if (stats._countBytesFont.HasValue)
			{
				_countBytesFont = (_countBytesFont ?? 0) + stats._countBytesFont.Value;
			}
			if (stats._countBytesHtml.HasValue)
			{
				_countBytesHtml = (_countBytesHtml ?? 0) + stats._countBytesHtml.Value;
			}
			if (stats._countBytesImage.HasValue)
			{
				_countBytesImage = (_countBytesImage ?? 0) + stats._countBytesImage.Value;
			}
			if (stats._countBytesMedia.HasValue)
			{
				_countBytesMedia = (_countBytesMedia ?? 0) + stats._countBytesMedia.Value;
			}
			if (stats._countBytesOther.HasValue)
			{
				_countBytesOther = (_countBytesOther ?? 0) + stats._countBytesOther.Value;
			}
			if (stats._countBytesScript.HasValue)
			{
				_countBytesScript = (_countBytesScript ?? 0) + stats._countBytesScript.Value;
			}
			if (stats._countBytesXml.HasValue)
			{
				_countBytesXml = (_countBytesXml ?? 0) + stats._countBytesXml.Value;
			}
			if (stats._timingCssMSec.HasValue)
			{
				_timingCssMSec = (_timingCssMSec ?? 0) + stats._timingCssMSec.Value;
			}
			if (stats._timingFlashMSec.HasValue)
			{
				_timingFlashMSec = (_timingFlashMSec ?? 0) + stats._timingFlashMSec.Value;
			}
			if (stats._timingFontMSec.HasValue)
			{
				_timingFontMSec = (_timingFontMSec ?? 0) + stats._timingFontMSec.Value;
			}
			if (stats._timingHtmlMSec.HasValue)
			{
				_timingHtmlMSec = (_timingHtmlMSec ?? 0) + stats._timingHtmlMSec.Value;
			}
			if (stats._timingImageMSec.HasValue)
			{
				_timingImageMSec = (_timingImageMSec ?? 0) + stats._timingImageMSec.Value;
			}
			if (stats._timingMediaMSec.HasValue)
			{
				_timingMediaMSec = (_timingMediaMSec ?? 0) + stats._timingMediaMSec.Value;
			}
			if (stats._timingOtherMSec.HasValue)
			{
				_timingOtherMSec = (_timingOtherMSec ?? 0) + stats._timingOtherMSec.Value;
			}
			if (stats._timingScriptMSec.HasValue)
			{
				_timingScriptMSec = (_timingScriptMSec ?? 0) + stats._timingScriptMSec.Value;
			}
			if (stats._timingXmlMSec.HasValue)
			{
				_timingXmlMSec = (_timingXmlMSec ?? 0) + stats._timingXmlMSec.Value;
			}
		}
		/// <summary>
		/// Resets every counter to zero and every total to null, and clears the version-serialized
		/// flag. Base-class data such as Version is left as it was, so a cleared instance still
		/// writes with its previous version.
		/// </summary>
		public void Clear()
		{
			_isVersionSerialized = false;
			_countCached = 0;
			_countContentTypeCss = 0;
			_countContentTypeFlash = 0;
			_countContentTypeFont = 0;
			_countContentTypeHtml = 0;
			_countContentTypeImage = 0;
			_countContentTypeMedia = 0;
			_countContentTypeOther = 0;
			_countContentTypeScript = 0;
			_countContentTypeXml = 0;
			_countRedirections = 0;
			_countBytesCss = null;
			_countBytesFlash = null;
			_countBytesFont = null;
			_countBytesHtml = null;
			_countBytesImage = null;
			_countBytesMedia = null;
			_countBytesOther = null;
			_countBytesScript = null;
			_countBytesXml = null;
			_timingCssMSec = null;
			_timingFlashMSec = null;
			_timingFontMSec = null;
			_timingHtmlMSec = null;
			_timingImageMSec = null;
			_timingMediaMSec = null;
			_timingOtherMSec = null;
			_timingScriptMSec = null;
			_timingXmlMSec = null;
		}

		#endregion
	}
}
