/*
 * Holds request statistics for a synthetic node, broken down by content type: a request count per
 * type, plus redirection and cached-response counters, and optional per-type byte totals and load
 * times. Values build up through the Apply overloads, which add one waterfall metric or merge
 * another instance with capped counters. They leave through a version-gated binary record, a
 * positional JSON array, a nested JSON dictionary, XML, macro lookups, HTML monitor rows and
 * ToString. The binary and array forms store fields by position, so reader and writer must keep
 * the same field order and the same version tests. Counts are read before any byte or timing
 * values, because they decide which of those are present.
 */
using System;
using System.Collections.Generic;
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

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	/// <summary>
	/// Every field stays a plain value with no cross-field checks, except in the binary form.
	/// There, a byte total or timing is stored only when its content-type count is positive, so the
	/// counts must be set before such a record is written.
	/// </summary>
	[Serializable]
	[DataContract]
	public class HttpRequestStatsData : BaseVersionedData, ICloneable, IEquatable<HttpRequestStatsData>, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize
	{
		/// <summary>
		/// Highest layout version the serializers here understand. Version 2 adds the cached
		/// counter, version 3 adds the font count and the nine per-type byte totals, and version 4
		/// adds the nine per-type timings.
		/// </summary>
		public const byte CurrentVersionValue = 4;
		public const string ClassName = "HttpRequestStatsData";
		/// <summary>
		/// Keys that Randomize looks up in its parameter dictionary through RandomizeUtility. Each
		/// key is paired with a static RandomizeParameter of the same name in the tests region,
		/// which acts as the default when the dictionary gives no override.
		/// </summary>
		public const string RandomizeVersionKey = "HttpRequestStatsData.Version";
		public const string RandomizeCountBytesCssKey = "HttpRequestStatsData.CountBytesCss";
		public const string RandomizeCountBytesFlashKey = "HttpRequestStatsData.CountBytesFlash";
		public const string RandomizeCountBytesFontKey = "HttpRequestStatsData.CountBytesFont";
		public const string RandomizeCountBytesHtmlKey = "HttpRequestStatsData.CountBytesHtml";
		public const string RandomizeCountBytesImageKey = "HttpRequestStatsData.CountBytesImage";
		public const string RandomizeCountBytesMediaKey = "HttpRequestStatsData.CountBytesMedia";
		public const string RandomizeCountBytesOtherKey = "HttpRequestStatsData.CountBytesOther";
		public const string RandomizeCountBytesScriptKey = "HttpRequestStatsData.CountBytesScript";
		public const string RandomizeCountBytesXmlKey = "HttpRequestStatsData.CountBytesXml";
		public const string RandomizeTimingCssMSecKey = "HttpRequestStatsData.TimingCssMSec";
		public const string RandomizeTimingFlashMSecKey = "HttpRequestStatsData.TimingFlashMSec";
		public const string RandomizeTimingFontMSecKey = "HttpRequestStatsData.TimingFontMSec";
		public const string RandomizeTimingHtmlMSecKey = "HttpRequestStatsData.TimingHtmlMSec";
		public const string RandomizeTimingImageMSecKey = "HttpRequestStatsData.TimingImageMSec";
		public const string RandomizeTimingMediaMSecKey = "HttpRequestStatsData.TimingMediaMSec";
		public const string RandomizeTimingOtherMSecKey = "HttpRequestStatsData.TimingOtherMSec";
		public const string RandomizeTimingScriptMSecKey = "HttpRequestStatsData.TimingScriptMSec";
		public const string RandomizeTimingXmlMSecKey = "HttpRequestStatsData.TimingXmlMSec";
		public const string RandomizeCountCachedKey = "HttpRequestStatsData.CountCached";
		public const string RandomizeCountContentTypeCssKey = "HttpRequestStatsData.CountContentTypeCss";
		public const string RandomizeCountContentTypeFlashKey = "HttpRequestStatsData.CountContentTypeFlash";
		public const string RandomizeCountContentTypeFontKey = "HttpRequestStatsData.CountContentTypeFont";
		public const string RandomizeCountContentTypeHtmlKey = "HttpRequestStatsData.CountContentTypeHtml";
		public const string RandomizeCountContentTypeImageKey = "HttpRequestStatsData.CountContentTypeImage";
		public const string RandomizeCountContentTypeMediaKey = "HttpRequestStatsData.CountContentTypeMedia";
		public const string RandomizeCountContentTypeOtherKey = "HttpRequestStatsData.CountContentTypeOther";
		public const string RandomizeCountContentTypeScriptKey = "HttpRequestStatsData.CountContentTypeScript";
		public const string RandomizeCountContentTypeXmlKey = "HttpRequestStatsData.CountContentTypeXml";
		public const string RandomizeCountRedirectionsKey = "HttpRequestStatsData.CountRedirections";
		/// <summary>
		/// Entry counts of the positional JSON array for each layout. Version 1 has 10: the
		/// version, redirections, and the eight counts for image, script, html, css, xml, flash,
		/// media and other. Version 2 adds cached, giving 11. Version 3 adds the font count and
		/// nine byte totals, giving 21.
		/// </summary>
		private const int JsonSizeV1 = 10;
		private const int JsonSizeV2 = 11;
		private const int JsonSizeV3 = 21;
		
		/// <summary>
		/// Upper bound, in milliseconds, for every randomized timing. The lower bound passed next
		/// to it is 1.
		/// </summary>
		private const long MaxRandomizeMsecTime = 100000L;
		
		/// <summary>
		/// Element names shared by the dictionary JSON form and the XML form. The same sub-keys are
		/// reused under the Counter, Byte/Response and Timing branches, so one name addresses a
		/// content type in all three.
		/// </summary>
		private const string JsonKeyContentType = "ContentType";
		private const string JsonSubKeyCached = "Cached";
		/// <summary>
		/// Internal rather than private, so other types in the same assembly can address the
		/// redirections entry of the Counter dictionary.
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

		/// <summary>
		/// Counters stored as byte range from 0 to 255. Apply caps them at byte.MaxValue instead of
		/// letting them wrap.
		/// </summary>
		private byte _countRedirections;
		private byte _countCached;
		/// <summary>
		/// Image and script counts are short, so Apply caps them at 32767. They also take two bytes
		/// each in the binary record, unlike the one-byte counts beside them.
		/// </summary>
		private short _countContentTypeImage;
		private short _countContentTypeScript;
		private byte _countContentTypeHtml;
		private byte _countContentTypeCss;
		private byte _countContentTypeXml;
		private byte _countContentTypeFlash;
		private byte _countContentTypeFont;
		private byte _countContentTypeMedia;
		private byte _countContentTypeOther;
		/// <summary>
		/// Per-type response byte totals. Null means nothing was recorded for that type. The array
		/// and binary writers and the text output turn null into 0 through GetValueOrDefault.
		/// </summary>
		private uint? _countBytesCss;
		private uint? _countBytesFlash;
		private uint? _countBytesFont;
		private uint? _countBytesHtml;
		private uint? _countBytesImage;
		private uint? _countBytesMedia;
		private uint? _countBytesOther;
		private uint? _countBytesScript;
		private uint? _countBytesXml;
		/// <summary>
		/// Per-type timing sums in milliseconds, built from each metric's normalized load time in
		/// Apply. Like the byte totals, null means no value was recorded.
		/// </summary>
		private uint? _timingCssMSec;
		private uint? _timingFlashMSec;
		private uint? _timingFontMSec;
		private uint? _timingHtmlMSec;
		private uint? _timingImageMSec;
		private uint? _timingMediaMSec;
		private uint? _timingOtherMSec;
		private uint? _timingScriptMSec;
		private uint? _timingXmlMSec;
		/// <summary>
		/// Set by the binary and JSON-array readers and cleared by Clear. Equals uses it to decide
		/// whether the base-class state is part of the comparison.
		/// </summary>
		private bool _isVersionSerialized;

		/// <summary>
		/// The byte-total properties are plain pass-throughs with no range check, exposed as data
		/// members. Setting one does not touch the matching count, so the binary writer still drops
		/// it while that count is zero.
		/// </summary>
		[DataMember]
		public uint? CountBytesCss
		{
			get
			{
				return _countBytesCss;
			}
			set
			{
				_countBytesCss = value;
			}
		}

		[DataMember]
		public uint? CountBytesFlash
		{
			get
			{
				return _countBytesFlash;
			}
			set
			{
				_countBytesFlash = value;
			}
		}

		[DataMember]
		public uint? CountBytesFont
		{
			get
			{
				return _countBytesFont;
			}
			set
			{
				_countBytesFont = value;
			}
		}

		[DataMember]
		public uint? CountBytesHtml
		{
			get
			{
				return _countBytesHtml;
			}
			set
			{
				_countBytesHtml = value;
			}
		}

		[DataMember]
		public uint? CountBytesImage
		{
			get
			{
				return _countBytesImage;
			}
			set
			{
				_countBytesImage = value;
			}
		}

		[DataMember]
		public uint? CountBytesMedia
		{
			get
			{
				return _countBytesMedia;
			}
			set
			{
				_countBytesMedia = value;
			}
		}

		[DataMember]
		public uint? CountBytesOther
		{
			get
			{
				return _countBytesOther;
			}
			set
			{
				_countBytesOther = value;
			}
		}

		[DataMember]
		public uint? CountBytesScript
		{
			get
			{
				return _countBytesScript;
			}
			set
			{
				_countBytesScript = value;
			}
		}

		[DataMember]
		public uint? CountBytesXml
		{
			get
			{
				return _countBytesXml;
			}
			set
			{
				_countBytesXml = value;
			}
		}

		/// <summary>
		/// Timing properties, like the byte totals, store the value unchanged. Null and zero stay
		/// distinct here, although the JSON array round trip turns a stored 0 into null.
		/// </summary>
		[DataMember]
		public uint? TimingCssMSec
		{
			get
			{
				return _timingCssMSec;
			}
			set
			{
				_timingCssMSec = value;
			}
		}

		[DataMember]
		public uint? TimingFlashMSec
		{
			get
			{
				return _timingFlashMSec;
			}
			set
			{
				_timingFlashMSec = value;
			}
		}

		[DataMember]
		public uint? TimingFontMSec
		{
			get
			{
				return _timingFontMSec;
			}
			set
			{
				_timingFontMSec = value;
			}
		}

		[DataMember]
		public uint? TimingHtmlMSec
		{
			get
			{
				return _timingHtmlMSec;
			}
			set
			{
				_timingHtmlMSec = value;
			}
		}

		[DataMember]
		public uint? TimingImageMSec
		{
			get
			{
				return _timingImageMSec;
			}
			set
			{
				_timingImageMSec = value;
			}
		}

		[DataMember]
		public uint? TimingMediaMSec
		{
			get
			{
				return _timingMediaMSec;
			}
			set
			{
				_timingMediaMSec = value;
			}
		}

		[DataMember]
		public uint? TimingOtherMSec
		{
			get
			{
				return _timingOtherMSec;
			}
			set
			{
				_timingOtherMSec = value;
			}
		}

		[DataMember]
		public uint? TimingScriptMSec
		{
			get
			{
				return _timingScriptMSec;
			}
			set
			{
				_timingScriptMSec = value;
			}
		}

		[DataMember]
		public uint? TimingXmlMSec
		{
			get
			{
				return _timingXmlMSec;
			}
			set
			{
				_timingXmlMSec = value;
			}
		}

		/// <summary>
		/// Byte-typed counters accept any value from 0 to 255 unchanged through their setters.
		/// </summary>
		[DataMember]
		public byte CountCached
		{
			get
			{
				return _countCached;	
			}
			set
			{
				_countCached = value;
			}
		}

		[DataMember]
		public byte CountContentTypeCss
		{
			get
			{
				return _countContentTypeCss;	
			}
			set
			{
				_countContentTypeCss = value;
			}
		}

		[DataMember]
		public byte CountContentTypeFlash
		{
			get
			{
				return _countContentTypeFlash;	
			}
			set
			{
				_countContentTypeFlash = value;
			}
		}

		[DataMember]
		public byte CountContentTypeFont
		{
			get
			{
				return _countContentTypeFont;	
			}
			set
			{
				_countContentTypeFont = value;
			}
		}

		[DataMember]
		public byte CountContentTypeHtml
		{
			get
			{
				return _countContentTypeHtml;	
			}
			set
			{
				_countContentTypeHtml = value;
			}
		}

		[DataMember]
		public short CountContentTypeImage
		{
			get
			{
				return _countContentTypeImage;	
			}
			set
			{
				// Negative input is clamped to zero, so setting -5 stores 0. Only this setter
				// clamps; the readers and Apply write the field directly.
				_countContentTypeImage = Math.Max((short)0, value);
			}
		}

		[DataMember]
		public byte CountContentTypeMedia
		{
			get
			{
				return _countContentTypeMedia;	
			}
			set
			{
				_countContentTypeMedia = value;
			}
		}

		[DataMember]
		public byte CountContentTypeOther
		{
			get
			{
				return _countContentTypeOther;	
			}
			set
			{
				_countContentTypeOther = value;
			}
		}

		[DataMember]
		public short CountContentTypeScript
		{
			get
			{
				return _countContentTypeScript;	
			}
			set
			{
				// Same clamp as the image count: negative values become 0 and positive values pass
				// through unchanged.
				_countContentTypeScript = Math.Max((short)0, value);
			}
		}

		[DataMember]
		public byte CountContentTypeXml
		{
			get
			{
				return _countContentTypeXml;	
			}
			set
			{
				_countContentTypeXml = value;
			}
		}

		[DataMember]
		public byte CountRedirections
		{
			get
			{
				return _countRedirections;
			}
			set
			{
				_countRedirections = value;
			}
		}

		/// <summary>
		/// True when any of the nine per-type counts is positive. Redirections, cached responses,
		/// byte totals and timings are not considered. The JSON dictionary and XML writers use it
		/// to decide whether to emit any per-type data.
		/// </summary>
		public bool HasContentTypes
		{
			get
			{
				return 0 < _countContentTypeImage || 0 < _countContentTypeScript || 0 < _countContentTypeHtml || 0 < _countContentTypeCss || 0 < _countContentTypeXml || 0 < _countContentTypeFlash || 0 < _countContentTypeFont || 0 < _countContentTypeMedia || 0 < _countContentTypeOther;
			}
		}
		
		/// <summary>
		/// Looks only at counters. An instance whose counts are all zero but which still holds byte
		/// totals or timings reports empty.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return _countRedirections == 0 && _countCached == 0 &&  ! HasContentTypes;
			}
		}

		public override byte CurrentVersion
		{
			get
			{
				return CurrentVersionValue;
			}
		}

		/// <summary>
		/// Used as the list capacity by the JSON array writer and as the length check in the array
		/// reader after the version entry has been read.
		/// </summary>
		public virtual int JsonSize
		{
			get
			{
				byte version = Version;
				// Version 1 gives 10 and any higher version gives 11. For example, Version 4
				// yields JsonSizeV2.
				return version > 1 ? JsonSizeV2 : JsonSizeV1;
			}
		}

		/// <summary>
		/// Leaves all counts at zero and all byte totals and timings null. The serialization flag
		/// starts false.
		/// </summary>
		public HttpRequestStatsData()
		{
		}

		/// <summary>
		/// Copies every statistic field after the base copy. The serialization flag is not copied,
		/// so a copy starts with it false, and Equals called on the copy skips the base comparison.
		/// </summary>
		public HttpRequestStatsData(HttpRequestStatsData copyFrom)
			: base(copyFrom)
		{
			_countBytesCss= copyFrom._countBytesCss;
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

		/// <summary>
		/// Resolves a template keyword to this instance's value and returns whether it was
		/// recognized. Count keywords always produce digits. Byte and timing keywords produce
		/// digits, or an empty string when the value is null, and still return true in that case.
		/// Unknown keywords leave the result null and return false.
		/// </summary>
		public bool HandleMacros(string keyword, string[] parameters, out string result)
		{
			result = null;
			
			// Matching ignores case, so "CounterCached" and "countercached" both resolve. A null
			// keyword throws here before any lookup happens.
			keyword = keyword.ToLowerInvariant();

			switch (keyword)
			{
				// request stats aggregated from resources in a performance synthetic node
				case "counterredirections": result = _countRedirections.ToString(); break;
				case "countercached": result = _countCached.ToString(); break;
				// request stats counted as content types
				case "countercontenttypeimage": result = _countContentTypeImage.ToString(); break;
				case "countercontenttypescript": result = _countContentTypeScript.ToString(); break;
				case "countercontenttypehtml": result = _countContentTypeHtml.ToString(); break;
				case "countercontenttypecss": result = _countContentTypeCss.ToString(); break;
				case "countercontenttypexml": result = _countContentTypeXml.ToString(); break;
				case "countercontenttypeflash": result = _countContentTypeFlash.ToString(); break;
				case "countercontenttypemedia": result = _countContentTypeMedia.ToString(); break;
				case "countercontenttypefont": result = _countContentTypeFont.ToString(); break;
				case "countercontenttypeother": result = _countContentTypeOther.ToString(); break;
				// request stats by byte aggregated from resources in a performance synthetic node
				case "byteresponsecontenttypeimage": result = _countBytesImage.HasValue ? _countBytesImage.Value.ToString() : string.Empty; break;
				case "byteresponsecontenttypescript": result = _countBytesScript.HasValue ? _countBytesScript.Value.ToString() : string.Empty; break;
				case "byteresponsecontenttypehtml": result = _countBytesHtml.HasValue ? _countBytesHtml.Value.ToString() : string.Empty; break;
				case "byteresponsecontenttypecss":result = _countBytesCss.HasValue ? _countBytesCss.Value.ToString() : string.Empty; break;
				case "byteresponsecontenttypexml":result = _countBytesXml.HasValue ? _countBytesXml.Value.ToString() : string.Empty; break;
				case "byteresponsecontenttypeflash": result = _countBytesFlash.HasValue ? _countBytesFlash.Value.ToString() : string.Empty; break;
				case "byteresponsecontenttypemedia": result = _countBytesMedia.HasValue ? _countBytesMedia.Value.ToString() : string.Empty; break;
				case "byteresponsecontenttypefont": result = _countBytesFont.HasValue ? _countBytesFont.Value.ToString() : string.Empty; break;
				case "byteresponsecontenttypeother": result = _countBytesOther.HasValue ? _countBytesOther.Value.ToString() : string.Empty; break;
				// time taken to execute request stats by content type aggregated from resources in a performance synthetic node
				case "timingcontenttypeimage": result = _timingImageMSec.HasValue ? _timingImageMSec.Value.ToString() : string.Empty; break;
				case "timingcontenttypescript": result = _timingScriptMSec.HasValue ? _timingScriptMSec.Value.ToString() : string.Empty; break;
				case "timingcontenttypehtml": result = _timingHtmlMSec.HasValue ? _timingHtmlMSec.Value.ToString() : string.Empty; break;
				case "timingcontenttypecss":result = _timingCssMSec.HasValue ? _timingCssMSec.Value.ToString() : string.Empty; break;
				case "timingcontenttypexml":result = _timingXmlMSec.HasValue ? _timingXmlMSec.Value.ToString() : string.Empty; break;
				case "timingcontenttypeflash": result = _timingFlashMSec.HasValue ? _timingFlashMSec.Value.ToString() : string.Empty; break;
				case "timingcontenttypemedia": result = _timingMediaMSec.HasValue ? _timingMediaMSec.Value.ToString() : string.Empty; break;
				case "timingcontenttypefont": result = _timingFontMSec.HasValue ? _timingFontMSec.Value.ToString() : string.Empty; break;
				case "timingcontenttypeother": result = _timingOtherMSec.HasValue ? _timingOtherMSec.Value.ToString() : string.Empty; break;
				// Conditional macros are handed to LogicNode together with this method as the
				// callback, so the keywords inside the if or switch parameters are resolved
				// through this same switch.
				case "if": result = LogicNode.HandleMacroUsingIf(parameters, HandleMacros, false, false); break;
				case "switch": result = LogicNode.HandleMacroUsingSwitch(parameters, HandleMacros, true, false); break;
			}

			// Recognition depends only on whether some branch assigned a result. The if and switch
			// helpers count as handled whenever they return a non-null string.
			return result != null;
		}

		/// <summary>
		/// Passes this class's current version and its version randomize key to RandomizeUtility,
		/// which builds the parameter set for the requested version.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// Writes the four-byte value only when the paired count is positive, and writes a null
		/// value as 0. When the count is zero or negative, nothing is written, and the binary
		/// reader skips the same slot.
		/// </summary>
		private static void WriteContentMetric(BinaryWriter writer, short countContentType, uint? countMetric)
		{
			if (0 < countContentType)
				writer.Write(countMetric.GetValueOrDefault());
		}

		/// <summary>
		/// Mirror of WriteContentMetric: it consumes four bytes only when the paired count is
		/// positive. Otherwise the ref target keeps the null that Read has already assigned.
		/// </summary>
		private static void ReadContentMetric(BinaryReader reader, short countContentType, ref uint? countBytes)
		{
			if (0 < countContentType)
				countBytes = reader.ReadUInt32();
		}

		/// <summary>
		/// Array entries are written from GetValueOrDefault, so null becomes 0. Mapping 0 back to
		/// null restores that case, but a real total of 0 also reads back as null. For example, 0
		/// gives null and 1500 gives 1500.
		/// </summary>
		private static uint? ReadContentMetric(JsonObject json)
		{
			var value = (uint)json.IntegerObject;
			return 0 >= value ? default(uint?) : value;
		}

		/// <summary>
		/// Monitor cell text. A count of 3 with 12345 bytes gives "3 (12,345)" wrapped by
		/// HtmlUtility.Nobr, and a zero count gives a non-breaking space. The invariant culture
		/// keeps the comma group separator regardless of the server locale.
		/// </summary>
		private static string GetContentTypeInfo(short countContentType, uint? countBytes)
		{
			return 0 < countContentType ? HtmlUtility.Nobr(string.Format(CultureInfo.InvariantCulture, "{0} ({1:n0})", countContentType, countBytes.GetValueOrDefault() )) : "&nbsp;";
		}

		/// <summary>
		/// Lists only the nonzero counters, each as ", name=value", with the byte total in
		/// parentheses for content types. Example: redirections 2 plus 3 images of 12345 bytes
		/// gives "request_stats:  redir=2, image=3 (12,345)". An instance with all counters at zero
		/// gives an empty string.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			if (0 < _countRedirections) sb.AppendFormat(CultureInfo.InvariantCulture, ", redir={0}", _countRedirections);
			if (0 < _countCached) sb.AppendFormat(CultureInfo.InvariantCulture, ", cache={0}", _countCached);
			if (0 < _countContentTypeImage) sb.AppendFormat(CultureInfo.InvariantCulture, ", image={0} ({1:n0})", _countContentTypeImage, _countBytesImage.GetValueOrDefault());
			if (0 < _countContentTypeScript) sb.AppendFormat(CultureInfo.InvariantCulture, ", script={0} ({1:n0})", _countContentTypeScript, _countBytesScript.GetValueOrDefault());
			if (0 < _countContentTypeHtml) sb.AppendFormat(CultureInfo.InvariantCulture, ", html={0} ({1:n0})", _countContentTypeHtml, _countBytesHtml.GetValueOrDefault());
			if (0 < _countContentTypeCss) sb.AppendFormat(CultureInfo.InvariantCulture, ", css={0} ({1:n0})", _countContentTypeCss, _countBytesCss.GetValueOrDefault());
			if (0 < _countContentTypeXml) sb.AppendFormat(CultureInfo.InvariantCulture, ", xml={0} ({1:n0})", _countContentTypeXml, _countBytesXml.GetValueOrDefault());
			if (0 < _countContentTypeFlash) sb.AppendFormat(CultureInfo.InvariantCulture, ", flash={0} ({1:n0})", _countContentTypeFlash, _countBytesFlash.GetValueOrDefault());
			if (0 < _countContentTypeMedia) sb.AppendFormat(CultureInfo.InvariantCulture, ", media={0} ({1:n0})", _countContentTypeMedia, _countBytesMedia.GetValueOrDefault());
			if (0 < _countContentTypeFont) sb.AppendFormat(CultureInfo.InvariantCulture, ", font={0} ({1:n0})", _countContentTypeFont, _countBytesFont.GetValueOrDefault());
			if (0 < _countContentTypeOther) sb.AppendFormat(CultureInfo.InvariantCulture, ", other={0} ({1:n0})", _countContentTypeOther, _countBytesOther.GetValueOrDefault());
			// Substring(2) strips the leading ", " of the first entry. The length test avoids
			// calling Substring on an empty builder.
			return 0 < sb.Length ? string.Format(CultureInfo.InvariantCulture, "request_stats:  {0}", sb.ToString().Substring(2)) : string.Empty;
		}

		/// <summary>
		/// Clone goes through the copy constructor, so it has the same field coverage and the
		/// serialization flag is reset.
		/// </summary>
		public object Clone()
		{
			return new HttpRequestStatsData(this);
		}

		/// <summary>
		/// Binary layout after the base record: redirections (1 byte), image and script counts (2
		/// bytes each), then six one-byte counts. From version 2 there is cached; from version 3
		/// the font count and gated byte totals; from version 4 the gated timings; then an
		/// end-of-record marker.
		/// </summary>
		public override void Write(BinaryWriter writer)
		{
			// The base record goes first because it carries the Version that decides which
			// optional blocks follow, and Read needs that version before it reaches them.
			base.Write(writer);

			// Field order here must match Read exactly, since the record holds no names or
			// lengths.
			writer.Write(_countRedirections);
			writer.Write(_countContentTypeImage);
			writer.Write(_countContentTypeScript);
			writer.Write(_countContentTypeHtml);
			writer.Write(_countContentTypeCss);
			writer.Write(_countContentTypeXml);
			writer.Write(_countContentTypeFlash);
			writer.Write(_countContentTypeMedia);
			writer.Write(_countContentTypeOther);

			// Example at version 4 with only the CSS count at 2: after the base, 1+2+2+6 bytes of
			// counts, 1 for cached, 1 for font, 4 for the CSS byte total and 4 for the CSS timing,
			// 21 bytes in all before the end marker.
			byte version = Version;
			if (version > 1)
			{
				writer.Write(_countCached);
				
				if (version > 2)
				{
					// The font count is written before any byte total, so the reader knows it when
					// it reaches the font slot in the gated blocks that follow.
					writer.Write(_countContentTypeFont);

					// Each total is gated on its own count, so the order of these nine calls (css,
					// flash, font, html, image, media, other, script, xml) is part of the format
					// and must match Read.
					WriteContentMetric(writer, _countContentTypeCss, _countBytesCss);
					WriteContentMetric(writer, _countContentTypeFlash, _countBytesFlash);
					WriteContentMetric(writer, _countContentTypeFont, _countBytesFont);
					WriteContentMetric(writer, _countContentTypeHtml, _countBytesHtml);
					WriteContentMetric(writer, _countContentTypeImage, _countBytesImage);
					WriteContentMetric(writer, _countContentTypeMedia, _countBytesMedia);
					WriteContentMetric(writer, _countContentTypeOther, _countBytesOther);
					WriteContentMetric(writer, _countContentTypeScript, _countBytesScript);
					WriteContentMetric(writer, _countContentTypeXml, _countBytesXml);

					if (version > 3)
					{
						// Timings reuse the count gates of the byte totals, in the same nine-type
						// order.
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
			// Closes the record with BinaryFileUtility's end-of-record marker; Read consumes it
			// through ReadEndOfRecord.
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		/// <summary>
		/// Reads the layout that Write produces. Whatever is not present in the stored version is
		/// reset to zero or null, so values left from earlier use cannot survive a read.
		/// </summary>
		public override void Read(BinaryReader reader)
		{
			// The flag is set first, so Equals includes the base comparison for any instance
			// filled from a binary record.
			_isVersionSerialized = true;
		
			// The base read sets the Version, which is then used to pick the optional blocks
			// below.
			base.Read(reader);

			_countRedirections = reader.ReadByte();
			_countContentTypeImage = reader.ReadInt16();
			_countContentTypeScript = reader.ReadInt16();
			_countContentTypeHtml = reader.ReadByte();
			_countContentTypeCss = reader.ReadByte();
			_countContentTypeXml = reader.ReadByte();
			_countContentTypeFlash = reader.ReadByte();
			_countContentTypeMedia = reader.ReadByte();
			_countContentTypeOther = reader.ReadByte();

			byte version = Version;
			// Cached, font and every byte total and timing are reset before the version checks. A
			// version 1 record therefore yields zero and null values instead of old ones.
			_countCached = 0;
			_countContentTypeFont = 0;
			_countBytesCss = default(uint?);
			_countBytesFlash = default(uint?);
			_countBytesFont = default(uint?);
			_countBytesHtml = default(uint?);
			_countBytesImage = default(uint?);
			_countBytesMedia = default(uint?);
			_countBytesOther = default(uint?);
			_countBytesScript = default(uint?);
			_countBytesXml = default(uint?);
			_timingCssMSec = default(uint?);
			_timingFlashMSec = default(uint?);
			_timingFontMSec = default(uint?);
			_timingHtmlMSec = default(uint?);
			_timingImageMSec = default(uint?);
			_timingMediaMSec = default(uint?);
			_timingOtherMSec = default(uint?);
			_timingScriptMSec = default(uint?);
			_timingXmlMSec = default(uint?);

			if (version > 1)
			{
				_countCached = reader.ReadByte();

				if (version > 2)
				{
					// The font count has to be known before the gated reads below, because the
					// font slot exists only when this count is positive.
					_countContentTypeFont = reader.ReadByte();

					// Each read depends on a count already loaded above. A record whose counts
					// differ from the writer's shifts every following read.
					ReadContentMetric(reader, _countContentTypeCss, ref _countBytesCss);
					ReadContentMetric(reader, _countContentTypeFlash, ref _countBytesFlash);
					ReadContentMetric(reader, _countContentTypeFont, ref _countBytesFont);
					ReadContentMetric(reader, _countContentTypeHtml, ref _countBytesHtml);
					ReadContentMetric(reader, _countContentTypeImage, ref _countBytesImage);
					ReadContentMetric(reader, _countContentTypeMedia, ref _countBytesMedia);
					ReadContentMetric(reader, _countContentTypeOther, ref _countBytesOther);
					ReadContentMetric(reader, _countContentTypeScript, ref _countBytesScript);
					ReadContentMetric(reader, _countContentTypeXml, ref _countBytesXml);

					if (version > 3)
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

			// Consumes the marker written by WriteEndOfRecord, so the next record starts at the
			// right position.
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		/// <summary>
		/// Builds the positional array form: the version first, then the same fields in the same
		/// order as the binary record. Unlike the binary form, byte totals and timings are not
		/// gated on counts, so each one takes a slot, with null written as 0.
		/// </summary>
		public void Write(out JsonObject writer)
		{
			var array = new List<JsonObject>(JsonSize);

			// version
			byte version = Version;
			// The version goes in slot 0, so a reader can work out the expected length before it
			// touches any other entry.
			array.Add(new JsonObject(version));

			// counters
			array.Add(new JsonObject(_countRedirections));
			array.Add(new JsonObject(_countContentTypeImage));
			array.Add(new JsonObject(_countContentTypeScript));
			array.Add(new JsonObject(_countContentTypeHtml));
			array.Add(new JsonObject(_countContentTypeCss));
			array.Add(new JsonObject(_countContentTypeXml));
			array.Add(new JsonObject(_countContentTypeFlash));
			array.Add(new JsonObject(_countContentTypeMedia));
			array.Add(new JsonObject(_countContentTypeOther));

			// Full sizes by version: 10 entries for version 1, 11 for version 2, 21 for version 3
			// and 30 for version 4.
			if (version > 1)
			{
				// counter
				array.Add(new JsonObject(_countCached));
				
				if (version > 2)
				{
					// counter
					array.Add(new JsonObject(_countContentTypeFont));

					// bytes
					array.Add(new JsonObject(_countBytesCss.GetValueOrDefault()));
					array.Add(new JsonObject(_countBytesFlash.GetValueOrDefault()));
					array.Add(new JsonObject(_countBytesFont.GetValueOrDefault()));
					array.Add(new JsonObject(_countBytesHtml.GetValueOrDefault()));
					array.Add(new JsonObject(_countBytesImage.GetValueOrDefault()));
					array.Add(new JsonObject(_countBytesMedia.GetValueOrDefault()));
					array.Add(new JsonObject(_countBytesOther.GetValueOrDefault()));
					array.Add(new JsonObject(_countBytesScript.GetValueOrDefault()));
					array.Add(new JsonObject(_countBytesXml.GetValueOrDefault()));

					if (version > 3)
					{
						// timings
						array.Add(new JsonObject(_timingCssMSec.GetValueOrDefault()));
						array.Add(new JsonObject(_timingFlashMSec.GetValueOrDefault()));
						array.Add(new JsonObject(_timingFontMSec.GetValueOrDefault()));
						array.Add(new JsonObject(_timingHtmlMSec.GetValueOrDefault()));
						array.Add(new JsonObject(_timingImageMSec.GetValueOrDefault()));
						array.Add(new JsonObject(_timingMediaMSec.GetValueOrDefault()));
						array.Add(new JsonObject(_timingOtherMSec.GetValueOrDefault()));
						array.Add(new JsonObject(_timingScriptMSec.GetValueOrDefault()));
						array.Add(new JsonObject(_timingXmlMSec.GetValueOrDefault()));
					}
				}
			}

			// Wraps the list as a JSON array and hands it back through the out parameter.
			writer = new JsonObject(array);
		}

		/// <summary>
		/// Reads the positional array produced by Write(out JsonObject), moving one index through
		/// the entries in writer order.
		/// </summary>
		public void Read(JsonObject reader)
		{
			_isVersionSerialized = true;
		
			// The array is checked against the version 1 length before slot 0 is read. The second
			// check has to wait until Version is assigned, because JsonSize depends on it.
			reader.ValidateArray(JsonSizeV1);

			var array = reader.ArrayObject;
			int index = 0;

			// Assigns the base Version from slot 0, so JsonSize and the version tests below
			// reflect the stored layout, not the object's previous state.
			Version = (byte)array[index++].IntegerObject;
			reader.ValidateArray(JsonSize);

			// Integer entries are cast straight to the field types, so a value outside the byte or
			// short range is truncated by the cast rather than rejected.
			_countRedirections = (byte)array[index++].IntegerObject;
			_countContentTypeImage = (short)array[index++].IntegerObject;
			_countContentTypeScript = (short)array[index++].IntegerObject;
			_countContentTypeHtml = (byte)array[index++].IntegerObject;
			_countContentTypeCss = (byte)array[index++].IntegerObject;
			_countContentTypeXml = (byte)array[index++].IntegerObject;
			_countContentTypeFlash = (byte)array[index++].IntegerObject;
			_countContentTypeMedia = (byte)array[index++].IntegerObject;
			_countContentTypeOther = (byte)array[index++].IntegerObject;

			byte version = Version;
			// Fields not present in older layouts are reset, just as in the binary reader.
			_countCached = 0;
			_countContentTypeFont = 0;
			_countBytesCss = default(uint?);
			_countBytesFlash = default(uint?);
			_countBytesFont = default(uint?);
			_countBytesHtml = default(uint?);
			_countBytesImage = default(uint?);
			_countBytesMedia = default(uint?);
			_countBytesOther = default(uint?);
			_countBytesScript = default(uint?);
			_countBytesXml = default(uint?);
			_timingCssMSec = default(uint?);
			_timingFlashMSec = default(uint?);
			_timingFontMSec = default(uint?);
			_timingHtmlMSec = default(uint?);
			_timingImageMSec = default(uint?);
			_timingMediaMSec = default(uint?);
			_timingOtherMSec = default(uint?);
			_timingScriptMSec = default(uint?);
			_timingXmlMSec = default(uint?);

			if (version > 1)
			{
				_countCached = (byte)array[index++].IntegerObject;
				
				if (version > 2)
				{
					_countContentTypeFont = (byte)array[index++].IntegerObject;

					// Zero entries become null through ReadContentMetric, which undoes the
					// GetValueOrDefault used by the writer.
					_countBytesCss = ReadContentMetric(array[index++]);
					_countBytesFlash = ReadContentMetric(array[index++]);
					_countBytesFont = ReadContentMetric(array[index++]);
					_countBytesHtml = ReadContentMetric(array[index++]);
					_countBytesImage = ReadContentMetric(array[index++]);
					_countBytesMedia = ReadContentMetric(array[index++]);
					_countBytesOther = ReadContentMetric(array[index++]);
					_countBytesScript = ReadContentMetric(array[index++]);
					_countBytesXml = ReadContentMetric(array[index++]);

					if (version > 3)
					{
						_timingCssMSec = ReadContentMetric(array[index++]);
						_timingFlashMSec = ReadContentMetric(array[index++]);
						_timingFontMSec = ReadContentMetric(array[index++]);
						_timingHtmlMSec = ReadContentMetric(array[index++]);
						_timingImageMSec = ReadContentMetric(array[index++]);
						_timingMediaMSec = ReadContentMetric(array[index++]);
						_timingOtherMSec = ReadContentMetric(array[index++]);
						_timingScriptMSec = ReadContentMetric(array[index++]);
						_timingXmlMSec = ReadContentMetric(array[index++]);
					}
				}
			}
		}

		/// <summary>
		/// Writes the named dictionary form. Counter holds Cached, Redirections and ContentType
		/// counts, Byte/Response/ContentType holds byte totals, and Timing/ContentType holds
		/// timings. A zero counter and a null value are both left out, not written as 0.
		/// </summary>
		public override void Write(IDictionary<string, JsonObject> writer)
		{
			// The Counter dictionary is obtained even when every counter is zero, before the
			// nonzero checks decide what goes into it.
			var dict = JsonObject.GetJsonDictionaryForWriting(writer, "Counter");

			// request stats aggregated from resources in this synthetic node as counters

			if (0 < _countCached)
				dict[JsonSubKeyCached] = new JsonObject(_countCached);

			if (0 < _countRedirections)
				dict[JsonSubKeyRedirections] = new JsonObject(_countRedirections);

			// Per-type branches are written only when at least one count is positive. With no
			// content types, no Byte or Timing dictionaries are requested.
			if (HasContentTypes)
			{
				// request stats aggregated from content types as counters and bytes
				var dictCounterContentType = JsonObject.GetJsonDictionaryForWriting(dict, JsonKeyContentType);
				var dictCounterByte = JsonObject.GetJsonDictionaryForWriting(JsonObject.GetJsonDictionaryForWriting(writer, "Byte"), "Response");
				var dictContentTypeByte = JsonObject.GetJsonDictionaryForWriting(dictCounterByte, JsonKeyContentType);
				WriteJsonDictContentType(JsonSubKeyContentTypeImage, _countContentTypeImage, _countBytesImage, dictContentTypeByte, dictCounterContentType);
				WriteJsonDictContentType(JsonSubKeyContentTypeScript, _countContentTypeScript, _countBytesScript, dictContentTypeByte, dictCounterContentType);
				WriteJsonDictContentType(JsonSubKeyContentTypeHtml, _countContentTypeHtml, _countBytesHtml, dictContentTypeByte, dictCounterContentType);
				WriteJsonDictContentType(JsonSubKeyContentTypeCss, _countContentTypeCss, _countBytesCss, dictContentTypeByte, dictCounterContentType);
				WriteJsonDictContentType(JsonSubKeyContentTypeXml, _countContentTypeXml, _countBytesXml, dictContentTypeByte, dictCounterContentType);
				WriteJsonDictContentType(JsonSubKeyContentTypeFlash, _countContentTypeFlash, _countBytesFlash, dictContentTypeByte, dictCounterContentType);
				WriteJsonDictContentType(JsonSubKeyContentTypeMedia, _countContentTypeMedia, _countBytesMedia, dictContentTypeByte, dictCounterContentType);
				WriteJsonDictContentType(JsonSubKeyContentTypeFont, _countContentTypeFont, _countBytesFont, dictContentTypeByte, dictCounterContentType);
				WriteJsonDictContentType(JsonSubKeyContentTypeOther, _countContentTypeOther, _countBytesOther, dictContentTypeByte, dictCounterContentType);

				// request stats aggregated from content types as timings
				var dictTimingContentType = JsonObject.GetJsonDictionaryForWriting(JsonObject.GetJsonDictionaryForWriting(writer, "Timing"), JsonKeyContentType);
				WriteJsonDictContentType(JsonSubKeyContentTypeImage, _countContentTypeImage, _timingImageMSec, dictTimingContentType);
				WriteJsonDictContentType(JsonSubKeyContentTypeScript, _countContentTypeScript, _timingScriptMSec, dictTimingContentType);
				WriteJsonDictContentType(JsonSubKeyContentTypeHtml, _countContentTypeHtml, _timingHtmlMSec, dictTimingContentType);
				WriteJsonDictContentType(JsonSubKeyContentTypeCss, _countContentTypeCss, _timingCssMSec, dictTimingContentType);
				WriteJsonDictContentType(JsonSubKeyContentTypeXml, _countContentTypeXml, _timingXmlMSec, dictTimingContentType);
				WriteJsonDictContentType(JsonSubKeyContentTypeFlash, _countContentTypeFlash, _timingFlashMSec, dictTimingContentType);
				WriteJsonDictContentType(JsonSubKeyContentTypeMedia, _countContentTypeMedia, _timingMediaMSec, dictTimingContentType);
				WriteJsonDictContentType(JsonSubKeyContentTypeFont, _countContentTypeFont, _timingFontMSec, dictTimingContentType);
				WriteJsonDictContentType(JsonSubKeyContentTypeOther, _countContentTypeOther, _timingOtherMSec, dictTimingContentType);
			}
		}
		
		/// <summary>
		/// Skips a type whose count is not positive. Otherwise it writes the count when a counter
		/// dictionary is supplied, and writes the data value only when it is present. A type with
		/// count 2 and a null byte total gets a counter entry but no byte entry.
		/// </summary>
		private void WriteJsonDictContentType(string contentTypeKey, short countContentType, uint? contentTypeData, IDictionary<string, JsonObject> dictContentTypeData, IDictionary<string, JsonObject> dictCounterContentType = null)
		{
			if (0 < countContentType)
			{
				if (dictCounterContentType != null)
					dictCounterContentType[contentTypeKey] = new JsonObject(countContentType);
				if (contentTypeData.HasValue)
					dictContentTypeData[contentTypeKey] = new JsonObject(contentTypeData.Value);
			}
		}

		/// <summary>
		/// Clear runs first, so keys missing from the input leave zero or null values and the
		/// serialization flag is false afterwards. The three passes are independent and read
		/// separate branches of the input.
		/// </summary>
		public override void Read(IDictionary<string, JsonObject> reader)
		{
			Clear();

			ReadCounters(reader);
			ReadCountBytes(reader);
			ReadTimings(reader);
		}

		/// <summary>
		/// Follows Byte, then Response, then ContentType. A missing level at any step leaves all
		/// byte totals null.
		/// </summary>
		private void ReadCountBytes(IDictionary<string, JsonObject> reader)
		{
			var dictByte = JsonObject.GetJsonDictionaryForReading(reader, "Byte");
			if (dictByte != null)
			{
				var dictCounterByte = JsonObject.GetJsonDictionaryForReading(dictByte, "Response");
				if (dictCounterByte != null)
				{
					// response bytes
					var dictResponse = JsonObject.GetJsonDictionaryForReading(dictCounterByte, JsonKeyContentType);
					if (dictResponse != null)
					{
						JsonObject jsonObject;
						// A total is taken only when its key exists and holds an integer, and it
						// goes through MathUtility.ValidateUInt with the full uint range. Unlike
						// the binary reader, it is not tied to the matching count being positive.
						if (dictResponse.TryGetValue(JsonSubKeyContentTypeCss, out jsonObject) && jsonObject.IsInteger)
							_countBytesCss = MathUtility.ValidateUInt(jsonObject.IntegerObject, uint.MaxValue, 0u);
						if (dictResponse.TryGetValue(JsonSubKeyContentTypeFlash, out jsonObject) && jsonObject.IsInteger)
							_countBytesFlash = MathUtility.ValidateUInt(jsonObject.IntegerObject, uint.MaxValue, 0u);
						if (dictResponse.TryGetValue(JsonSubKeyContentTypeFont, out jsonObject) && jsonObject.IsInteger)
							_countBytesFont = MathUtility.ValidateUInt(jsonObject.IntegerObject, uint.MaxValue, 0u);
						if (dictResponse.TryGetValue(JsonSubKeyContentTypeHtml, out jsonObject) && jsonObject.IsInteger)
							_countBytesHtml = MathUtility.ValidateUInt(jsonObject.IntegerObject, uint.MaxValue, 0u);
						if (dictResponse.TryGetValue(JsonSubKeyContentTypeImage, out jsonObject) && jsonObject.IsInteger)
							_countBytesImage = MathUtility.ValidateUInt(jsonObject.IntegerObject, uint.MaxValue, 0u);
						if (dictResponse.TryGetValue(JsonSubKeyContentTypeMedia, out jsonObject) && jsonObject.IsInteger)
							_countBytesMedia = MathUtility.ValidateUInt(jsonObject.IntegerObject, uint.MaxValue, 0u);
						if (dictResponse.TryGetValue(JsonSubKeyContentTypeOther, out jsonObject) && jsonObject.IsInteger)
							_countBytesOther = MathUtility.ValidateUInt(jsonObject.IntegerObject, uint.MaxValue, 0u);
						if (dictResponse.TryGetValue(JsonSubKeyContentTypeScript, out jsonObject) && jsonObject.IsInteger)
							_countBytesScript = MathUtility.ValidateUInt(jsonObject.IntegerObject, uint.MaxValue, 0u);
						if (dictResponse.TryGetValue(JsonSubKeyContentTypeXml, out jsonObject) && jsonObject.IsInteger)
							_countBytesXml = MathUtility.ValidateUInt(jsonObject.IntegerObject, uint.MaxValue, 0u);
					}
				}
			}
		}

		/// <summary>
		/// Reads Timing/ContentType with the same per-key rules as the byte totals. Absent branches
		/// or keys leave the timings null.
		/// </summary>
		private void ReadTimings(IDictionary<string, JsonObject> reader)
		{
			var dict = JsonObject.GetJsonDictionaryForReading(reader, "Timing");
			if (dict != null)
			{
				var dictContentTypeData = JsonObject.GetJsonDictionaryForReading(dict, JsonKeyContentType);
				if (dictContentTypeData != null)
				{
					JsonObject jsonObject;
					if (dictContentTypeData.TryGetValue(JsonSubKeyContentTypeCss, out jsonObject) && jsonObject.IsInteger)
						_timingCssMSec = MathUtility.ValidateUInt(jsonObject.IntegerObject, uint.MaxValue, 0u);
					if (dictContentTypeData.TryGetValue(JsonSubKeyContentTypeFlash, out jsonObject) && jsonObject.IsInteger)
						_timingFlashMSec = MathUtility.ValidateUInt(jsonObject.IntegerObject, uint.MaxValue, 0u);
					if (dictContentTypeData.TryGetValue(JsonSubKeyContentTypeFont, out jsonObject) && jsonObject.IsInteger)
						_timingFontMSec = MathUtility.ValidateUInt(jsonObject.IntegerObject, uint.MaxValue, 0u);
					if (dictContentTypeData.TryGetValue(JsonSubKeyContentTypeHtml, out jsonObject) && jsonObject.IsInteger)
						_timingHtmlMSec = MathUtility.ValidateUInt(jsonObject.IntegerObject, uint.MaxValue, 0u);
					if (dictContentTypeData.TryGetValue(JsonSubKeyContentTypeImage, out jsonObject) && jsonObject.IsInteger)
						_timingImageMSec = MathUtility.ValidateUInt(jsonObject.IntegerObject, uint.MaxValue, 0u);
					if (dictContentTypeData.TryGetValue(JsonSubKeyContentTypeMedia, out jsonObject) && jsonObject.IsInteger)
						_timingMediaMSec = MathUtility.ValidateUInt(jsonObject.IntegerObject, uint.MaxValue, 0u);
					if (dictContentTypeData.TryGetValue(JsonSubKeyContentTypeOther, out jsonObject) && jsonObject.IsInteger)
						_timingOtherMSec = MathUtility.ValidateUInt(jsonObject.IntegerObject, uint.MaxValue, 0u);
					if (dictContentTypeData.TryGetValue(JsonSubKeyContentTypeScript, out jsonObject) && jsonObject.IsInteger)
						_timingScriptMSec = MathUtility.ValidateUInt(jsonObject.IntegerObject, uint.MaxValue, 0u);
					if (dictContentTypeData.TryGetValue(JsonSubKeyContentTypeXml, out jsonObject) && jsonObject.IsInteger)
						_timingXmlMSec = MathUtility.ValidateUInt(jsonObject.IntegerObject, uint.MaxValue, 0u);
				}
			}
		}

		/// <summary>
		/// Reads Cached and Redirections from Counter, then the per-type counts from
		/// Counter/ContentType. Each value is validated against its field's range and assigned
		/// directly.
		/// </summary>
		private void ReadCounters(IDictionary<string, JsonObject> reader)
		{
			JsonObject jsonObject;

			var dict = JsonObject.GetJsonDictionaryForReading(reader, "Counter");
			if (dict != null)
			{
				// request stats aggregated from resources in this synthetic node as counters
				if (dict.TryGetValue(JsonSubKeyCached, out jsonObject) && jsonObject.IsInteger)
					_countCached = MathUtility.ValidateByte(jsonObject.IntegerObject, byte.MaxValue, byte.MinValue);
				if (dict.TryGetValue(JsonSubKeyRedirections, out jsonObject) && jsonObject.IsInteger)
					_countRedirections = MathUtility.ValidateByte(jsonObject.IntegerObject, byte.MaxValue, byte.MinValue);

				// request stats aggregated from content types as counters and bytes
				var dictContentType = JsonObject.GetJsonDictionaryForReading(dict, JsonKeyContentType);
				if (dictContentType != null)
				{
					// Image and script counts are validated against the full short range,
					// including negatives, and stored directly in the fields. The property
					// setter's clamp to zero does not apply here.
					if (dictContentType.TryGetValue(JsonSubKeyContentTypeImage, out jsonObject) && jsonObject.IsInteger)
						_countContentTypeImage = MathUtility.ValidateShort(jsonObject.IntegerObject, short.MaxValue, short.MinValue);
					if (dictContentType.TryGetValue(JsonSubKeyContentTypeScript, out jsonObject) && jsonObject.IsInteger)
						_countContentTypeScript = MathUtility.ValidateShort(jsonObject.IntegerObject, short.MaxValue, short.MinValue);
					if (dictContentType.TryGetValue(JsonSubKeyContentTypeHtml, out jsonObject) && jsonObject.IsInteger)
						_countContentTypeHtml = MathUtility.ValidateByte(jsonObject.IntegerObject, byte.MaxValue, byte.MinValue);
					if (dictContentType.TryGetValue(JsonSubKeyContentTypeCss, out jsonObject) && jsonObject.IsInteger)
						_countContentTypeCss = MathUtility.ValidateByte(jsonObject.IntegerObject, byte.MaxValue, byte.MinValue);
					if (dictContentType.TryGetValue(JsonSubKeyContentTypeXml, out jsonObject) && jsonObject.IsInteger)
						_countContentTypeXml = MathUtility.ValidateByte(jsonObject.IntegerObject, byte.MaxValue, byte.MinValue);
					if (dictContentType.TryGetValue(JsonSubKeyContentTypeFlash, out jsonObject) && jsonObject.IsInteger)
						_countContentTypeFlash = MathUtility.ValidateByte(jsonObject.IntegerObject, byte.MaxValue, byte.MinValue);
					if (dictContentType.TryGetValue(JsonSubKeyContentTypeMedia, out jsonObject) && jsonObject.IsInteger)
						_countContentTypeMedia = MathUtility.ValidateByte(jsonObject.IntegerObject, byte.MaxValue, byte.MinValue);
					if (dictContentType.TryGetValue(JsonSubKeyContentTypeFont, out jsonObject) && jsonObject.IsInteger)
						_countContentTypeFont = MathUtility.ValidateByte(jsonObject.IntegerObject, byte.MaxValue, byte.MinValue);
					if (dictContentType.TryGetValue(JsonSubKeyContentTypeOther, out jsonObject) && jsonObject.IsInteger)
						_countContentTypeOther = MathUtility.ValidateByte(jsonObject.IntegerObject, byte.MaxValue, byte.MinValue);
				}
			}
		}

		/// <summary>
		/// XML mirror of the dictionary writer: a Counter node with Cached and Redirections, then,
		/// when any content-type count is positive, counts under Counter/ContentType plus sibling
		/// Byte and Timing trees under the same parent.
		/// </summary>
		public override void Write(XmlNode parent, XmlDocument document)
		{
			XmlNode nodeThis = XmlUtility.GetXmlNodeForWriting(parent, document, "Counter");

			// request stats aggregated from resources in this synthetic node as counters

			if (0 < _countCached)
				XmlUtility.GetXmlNodeForWritingValue(nodeThis, document, JsonSubKeyCached, _countCached);
			if (0 < _countRedirections)
				XmlUtility.GetXmlNodeForWritingValue(nodeThis, document, JsonSubKeyRedirections, _countRedirections);

			if (HasContentTypes)
			{
				// request stats aggregated from content types as counters and bytes

				var nodeContentType = XmlUtility.GetXmlNodeForWriting(nodeThis, document, JsonKeyContentType, false);

				// Both helpers attach to the outer parent, not to the Counter node, so Byte and
				// Timing sit beside Counter. This matches where the readers look.
				WriteXmlByteCounters(parent, document, nodeContentType);
				WriteXmlTimings(parent, document);
			}
		}

		/// <summary>
		/// Writes each positive content-type count into the Counter/ContentType node passed in. It
		/// also writes that type's byte total under Byte/Response/ContentType when the total has a
		/// value, so the count and byte writes share one count check per type.
		/// </summary>
		private void WriteXmlByteCounters(XmlNode parent, XmlDocument document, XmlNode nodeContentType)
		{
			var nodeByte = XmlUtility.GetXmlNodeForWriting(parent, document, "Byte");
			var nodeBytes = XmlUtility.GetXmlNodeForWriting(nodeByte, document, "Response");
			var nodeResponse = XmlUtility.GetXmlNodeForWriting(nodeBytes, document, JsonKeyContentType, false);

			if (0 < _countContentTypeImage)
			{
				XmlUtility.GetXmlNodeForWritingValue(nodeContentType, document, JsonSubKeyContentTypeImage, _countContentTypeImage);
				if (_countBytesImage.HasValue)
					XmlUtility.GetXmlNodeForWritingValue(nodeResponse, document, JsonSubKeyContentTypeImage, _countBytesImage.Value);
			}
			if (0 < _countContentTypeScript)
			{
				XmlUtility.GetXmlNodeForWritingValue(nodeContentType, document, JsonSubKeyContentTypeScript, _countContentTypeScript);
				if (_countBytesScript.HasValue)
					XmlUtility.GetXmlNodeForWritingValue(nodeResponse, document, JsonSubKeyContentTypeScript, _countBytesScript.Value);
			}
			if (0 < _countContentTypeHtml)
			{
				XmlUtility.GetXmlNodeForWritingValue(nodeContentType, document, JsonSubKeyContentTypeHtml, _countContentTypeHtml);
				if (_countBytesHtml.HasValue)
					XmlUtility.GetXmlNodeForWritingValue(nodeResponse, document, JsonSubKeyContentTypeHtml, _countBytesHtml.Value);
			}
			if (0 < _countContentTypeCss)
			{
				XmlUtility.GetXmlNodeForWritingValue(nodeContentType, document, JsonSubKeyContentTypeCss, _countContentTypeCss);
				if (_countBytesCss.HasValue)
					XmlUtility.GetXmlNodeForWritingValue(nodeResponse, document, JsonSubKeyContentTypeCss, _countBytesCss.Value);
			}
			if (0 < _countContentTypeXml)
			{
				XmlUtility.GetXmlNodeForWritingValue(nodeContentType, document, JsonSubKeyContentTypeXml, _countContentTypeXml);
				if (_countBytesXml.HasValue)
					XmlUtility.GetXmlNodeForWritingValue(nodeResponse, document, JsonSubKeyContentTypeXml, _countBytesXml.Value);
			}
			if (0 < _countContentTypeFlash)
			{
				XmlUtility.GetXmlNodeForWritingValue(nodeContentType, document, JsonSubKeyContentTypeFlash, _countContentTypeFlash);
				if (_countBytesFlash.HasValue)
					XmlUtility.GetXmlNodeForWritingValue(nodeResponse, document, JsonSubKeyContentTypeFlash, _countBytesFlash.Value);
			}
			if (0 < _countContentTypeMedia)
			{
				XmlUtility.GetXmlNodeForWritingValue(nodeContentType, document, JsonSubKeyContentTypeMedia, _countContentTypeMedia);
				if (_countBytesMedia.HasValue)
					XmlUtility.GetXmlNodeForWritingValue(nodeResponse, document, JsonSubKeyContentTypeMedia, _countBytesMedia.Value);
			}
			if (0 < _countContentTypeFont)
			{
				XmlUtility.GetXmlNodeForWritingValue(nodeContentType, document, JsonSubKeyContentTypeFont, _countContentTypeFont);
				if (_countBytesFont.HasValue)
					XmlUtility.GetXmlNodeForWritingValue(nodeResponse, document, JsonSubKeyContentTypeFont, _countBytesFont.Value);
			}
			if (0 < _countContentTypeOther)
			{
				XmlUtility.GetXmlNodeForWritingValue(nodeContentType, document, JsonSubKeyContentTypeOther, _countContentTypeOther);
				if (_countBytesOther.HasValue)
					XmlUtility.GetXmlNodeForWritingValue(nodeResponse, document, JsonSubKeyContentTypeOther, _countBytesOther.Value);
			}
		}

		/// <summary>
		/// Writes a timing only when its count is positive and the timing has a value. The
		/// Timing/ContentType path is created before these checks, even when no entry follows.
		/// </summary>
		private void WriteXmlTimings(XmlNode parent, XmlDocument document)
		{
			var nodeTiming = XmlUtility.GetXmlNodeForWriting(XmlUtility.GetXmlNodeForWriting(parent, document, "Timing"), document, JsonKeyContentType);

			if (0 < _countContentTypeImage && _timingImageMSec.HasValue)
				XmlUtility.GetXmlNodeForWritingValue(nodeTiming, document, JsonSubKeyContentTypeImage, _timingImageMSec.Value);
			if (0 < _countContentTypeScript && _timingScriptMSec.HasValue)
				XmlUtility.GetXmlNodeForWritingValue(nodeTiming, document, JsonSubKeyContentTypeScript, _timingScriptMSec.Value);
			if (0 < _countContentTypeHtml && _timingHtmlMSec.HasValue)
				XmlUtility.GetXmlNodeForWritingValue(nodeTiming, document, JsonSubKeyContentTypeHtml, _timingHtmlMSec.Value);
			if (0 < _countContentTypeCss && _timingCssMSec.HasValue)
				XmlUtility.GetXmlNodeForWritingValue(nodeTiming, document, JsonSubKeyContentTypeCss, _timingCssMSec.Value);
			if (0 < _countContentTypeXml && _timingXmlMSec.HasValue)
				XmlUtility.GetXmlNodeForWritingValue(nodeTiming, document, JsonSubKeyContentTypeXml, _timingXmlMSec.Value);
			if (0 < _countContentTypeFlash && _timingFlashMSec.HasValue)
				XmlUtility.GetXmlNodeForWritingValue(nodeTiming, document, JsonSubKeyContentTypeFlash, _timingFlashMSec.Value);
			if (0 < _countContentTypeMedia && _timingMediaMSec.HasValue)
				XmlUtility.GetXmlNodeForWritingValue(nodeTiming, document, JsonSubKeyContentTypeMedia, _timingMediaMSec.Value);
			if (0 < _countContentTypeFont && _timingFontMSec.HasValue)
				XmlUtility.GetXmlNodeForWritingValue(nodeTiming, document, JsonSubKeyContentTypeFont, _timingFontMSec.Value);
			if (0 < _countContentTypeOther && _timingOtherMSec.HasValue)
				XmlUtility.GetXmlNodeForWritingValue(nodeTiming, document, JsonSubKeyContentTypeOther, _timingOtherMSec.Value);
		}

		/// <summary>
		/// Clear runs first, then counters are read from Counter and Counter/ContentType. A missing
		/// node leaves the value at zero, and byte totals and timings come from the sibling trees.
		/// </summary>
		public override void Read(XmlNode parent)
		{
			Clear();

			XmlNode child;
			XmlNode nodeThis = XmlUtility.GetXmlNodeForReading(parent, "Counter");
			if (nodeThis != null)
			{
				// request stats aggregated from resources in this synthetic node as counters
				child = XmlUtility.GetXmlNodeForReading(nodeThis, JsonSubKeyCached);
				if (child != null)
					_countCached = XmlUtility.GetXmlNodeByte(child);
				child = XmlUtility.GetXmlNodeForReading(nodeThis, JsonSubKeyRedirections);
				if (child != null)
					_countRedirections = XmlUtility.GetXmlNodeByte(child);

				// request stats aggregated from content types as counters and bytes
				var nodeContentType = XmlUtility.GetXmlNodeForReading(nodeThis, JsonKeyContentType);
				if (nodeContentType != null)
				{
					child = XmlUtility.GetXmlNodeForReading(nodeContentType, JsonSubKeyContentTypeImage);
					if (child != null)
						_countContentTypeImage = XmlUtility.GetXmlNodeShort(child);
					child = XmlUtility.GetXmlNodeForReading(nodeContentType, JsonSubKeyContentTypeScript);
					if (child != null)
						_countContentTypeScript = XmlUtility.GetXmlNodeShort(child);
					child = XmlUtility.GetXmlNodeForReading(nodeContentType, JsonSubKeyContentTypeHtml);
					if (child != null)
						_countContentTypeHtml = XmlUtility.GetXmlNodeByte(child);
					child = XmlUtility.GetXmlNodeForReading(nodeContentType, JsonSubKeyContentTypeCss);
					if (child != null)
						_countContentTypeCss = XmlUtility.GetXmlNodeByte(child);
					child = XmlUtility.GetXmlNodeForReading(nodeContentType, JsonSubKeyContentTypeXml);
					if (child != null)
						_countContentTypeXml = XmlUtility.GetXmlNodeByte(child);
					child = XmlUtility.GetXmlNodeForReading(nodeContentType, JsonSubKeyContentTypeFlash);
					if (child != null)
						_countContentTypeFlash = XmlUtility.GetXmlNodeByte(child);
					child = XmlUtility.GetXmlNodeForReading(nodeContentType, JsonSubKeyContentTypeMedia);
					if (child != null)
						_countContentTypeMedia = XmlUtility.GetXmlNodeByte(child);
					child = XmlUtility.GetXmlNodeForReading(nodeContentType, JsonSubKeyContentTypeFont);
					if (child != null)
						_countContentTypeFont = XmlUtility.GetXmlNodeByte(child);
					child = XmlUtility.GetXmlNodeForReading(nodeContentType, JsonSubKeyContentTypeOther);
					if (child != null)
						_countContentTypeOther = XmlUtility.GetXmlNodeByte(child);
				}
			}

			// Byte totals and timings are read whether or not a Counter node was found, and they
			// are not tied to the counts read here.
			ReadByteCounters(parent);
			ReadXmlTimings(parent);
		}

		/// <summary>
		/// Walks Byte/Response/ContentType and stops quietly at the first missing level. Each
		/// present child sets its nullable total.
		/// </summary>
		private void ReadByteCounters(XmlNode parent)
		{
			var nodeByte = XmlUtility.GetXmlNodeForReading(parent, "Byte");
			if (nodeByte != null)
			{
				var nodeCounterByte = XmlUtility.GetXmlNodeForReading(nodeByte, "Response");
				if (nodeCounterByte != null)
				{
					// response bytes
					var nodeResponse = XmlUtility.GetXmlNodeForReading(nodeCounterByte, JsonKeyContentType);
					if (nodeResponse != null)
					{
						XmlNode child;
						child = XmlUtility.GetXmlNodeForReading(nodeResponse, JsonSubKeyContentTypeImage);
						if (child != null)
							_countBytesImage = XmlUtility.GetXmlNodeUInt(child);
						child = XmlUtility.GetXmlNodeForReading(nodeResponse, JsonSubKeyContentTypeScript);
						if (child != null)
							_countBytesScript = XmlUtility.GetXmlNodeUInt(child);
						child = XmlUtility.GetXmlNodeForReading(nodeResponse, JsonSubKeyContentTypeHtml);
						if (child != null)
							_countBytesHtml = XmlUtility.GetXmlNodeUInt(child);
						child = XmlUtility.GetXmlNodeForReading(nodeResponse, JsonSubKeyContentTypeCss);
						if (child != null)
							_countBytesCss = XmlUtility.GetXmlNodeUInt(child);
						child = XmlUtility.GetXmlNodeForReading(nodeResponse, JsonSubKeyContentTypeXml);
						if (child != null)
							_countBytesXml = XmlUtility.GetXmlNodeUInt(child);
						child = XmlUtility.GetXmlNodeForReading(nodeResponse, JsonSubKeyContentTypeFlash);
						if (child != null)
							_countBytesFlash = XmlUtility.GetXmlNodeUInt(child);
						child = XmlUtility.GetXmlNodeForReading(nodeResponse, JsonSubKeyContentTypeMedia);
						if (child != null)
							_countBytesMedia = XmlUtility.GetXmlNodeUInt(child);
						child = XmlUtility.GetXmlNodeForReading(nodeResponse, JsonSubKeyContentTypeFont);
						if (child != null)
							_countBytesFont = XmlUtility.GetXmlNodeUInt(child);
						child = XmlUtility.GetXmlNodeForReading(nodeResponse, JsonSubKeyContentTypeOther);
						if (child != null)
							_countBytesOther = XmlUtility.GetXmlNodeUInt(child);
					}
				}
			}
		}

		/// <summary>
		/// Returns early at each missing level, so partial XML leaves the remaining timings null
		/// instead of failing.
		/// </summary>
		private void ReadXmlTimings(XmlNode parent)
		{
			var nodeTiming = XmlUtility.GetXmlNodeForReading(parent, "Timing");
			if (nodeTiming == null)
				return;

			var nodeContentType = XmlUtility.GetXmlNodeForReading(nodeTiming, JsonKeyContentType);
			if (nodeContentType == null)
				return;

			XmlNode child;
			child = XmlUtility.GetXmlNodeForReading(nodeContentType, JsonSubKeyContentTypeImage);
			if (child != null)
				_timingImageMSec = XmlUtility.GetXmlNodeUInt(child);
			child = XmlUtility.GetXmlNodeForReading(nodeContentType, JsonSubKeyContentTypeScript);
			if (child != null)
				_timingScriptMSec = XmlUtility.GetXmlNodeUInt(child);
			child = XmlUtility.GetXmlNodeForReading(nodeContentType, JsonSubKeyContentTypeHtml);
			if (child != null)
				_timingHtmlMSec = XmlUtility.GetXmlNodeUInt(child);
			child = XmlUtility.GetXmlNodeForReading(nodeContentType, JsonSubKeyContentTypeCss);
			if (child != null)
				_timingCssMSec = XmlUtility.GetXmlNodeUInt(child);
			child = XmlUtility.GetXmlNodeForReading(nodeContentType, JsonSubKeyContentTypeXml);
			if (child != null)
				_timingXmlMSec = XmlUtility.GetXmlNodeUInt(child);
			child = XmlUtility.GetXmlNodeForReading(nodeContentType, JsonSubKeyContentTypeFlash);
			if (child != null)
				_timingFlashMSec = XmlUtility.GetXmlNodeUInt(child);
			child = XmlUtility.GetXmlNodeForReading(nodeContentType, JsonSubKeyContentTypeMedia);
			if (child != null)
				_timingMediaMSec = XmlUtility.GetXmlNodeUInt(child);
			child = XmlUtility.GetXmlNodeForReading(nodeContentType, JsonSubKeyContentTypeFont);
			if (child != null)
				_timingFontMSec = XmlUtility.GetXmlNodeUInt(child);
			child = XmlUtility.GetXmlNodeForReading(nodeContentType, JsonSubKeyContentTypeOther);
			if (child != null)
				_timingOtherMSec = XmlUtility.GetXmlNodeUInt(child);
		}

		/// <summary>
		/// Opens an HTML table with one header row of eleven columns. GetMonitorContent emits its
		/// cells in the same order, so any change to one has to be made in the other.
		/// </summary>
		public override string GetMonitorHeader(MonitorFormat format)
		{
			HtmlWriter sb = new HtmlWriter();
			sb.Table()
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
					.Th("Count<br/>Other")
				.TrEnd();

			return sb.ToString();
		}

		/// <summary>
		/// One data row that lines up with GetMonitorHeader. Zero counters show a non-breaking
		/// space, and content types show count plus byte total through GetContentTypeInfo. Timings
		/// are not shown.
		/// </summary>
		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter sb = new HtmlWriter();
			sb.Tr()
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
				.Td(GetContentTypeInfo(_countContentTypeOther, _countBytesOther))
				.TrEnd();

			return sb.ToString();
		}

		/// <summary>
		/// Compares every count, byte total and timing, with null byte totals and timings compared
		/// through ObjectUtility.Equals. The base comparison is included only when this instance's
		/// flag is set; the other instance's flag is not consulted.
		/// </summary>
		public bool Equals(HttpRequestStatsData other)
		{
			// When this instance came from a binary or array read, base equality is required as
			// well. A Clear or a copy resets the flag, which drops the base comparison from the
			// check.
			bool result =
				( ! _isVersionSerialized || base.Equals(other) )
				&& _countCached.Equals(other._countCached)
				&& _countRedirections.Equals(other._countRedirections)
				&& _countContentTypeImage.Equals(other._countContentTypeImage)
				&& _countContentTypeScript.Equals(other._countContentTypeScript)
				&& _countContentTypeHtml.Equals(other._countContentTypeHtml)
				&& _countContentTypeCss.Equals(other._countContentTypeCss)
				&& _countContentTypeXml.Equals(other._countContentTypeXml)
				&& _countContentTypeFlash.Equals(other._countContentTypeFlash)
				&& _countContentTypeMedia.Equals(other._countContentTypeMedia)
				&& _countContentTypeFont.Equals(other._countContentTypeFont)
				&& _countContentTypeOther.Equals(other._countContentTypeOther)
				&& ObjectUtility.Equals(_countBytesCss, other._countBytesCss)
				&& ObjectUtility.Equals(_countBytesFlash, other._countBytesFlash)
				&& ObjectUtility.Equals(_countBytesFont, other._countBytesFont)
				&& ObjectUtility.Equals(_countBytesHtml, other._countBytesHtml)
				&& ObjectUtility.Equals(_countBytesImage, other._countBytesImage)
				&& ObjectUtility.Equals(_countBytesMedia, other._countBytesMedia)
				&& ObjectUtility.Equals(_countBytesOther, other._countBytesOther)
				&& ObjectUtility.Equals(_countBytesScript, other._countBytesScript)
				&& ObjectUtility.Equals(_countBytesXml, other._countBytesXml)
				&& ObjectUtility.Equals(_timingCssMSec, other._timingCssMSec)
				&& ObjectUtility.Equals(_timingFlashMSec, other._timingFlashMSec)
				&& ObjectUtility.Equals(_timingFontMSec, other._timingFontMSec)
				&& ObjectUtility.Equals(_timingHtmlMSec, other._timingHtmlMSec)
				&& ObjectUtility.Equals(_timingImageMSec, other._timingImageMSec)
				&& ObjectUtility.Equals(_timingMediaMSec, other._timingMediaMSec)
				&& ObjectUtility.Equals(_timingOtherMSec, other._timingOtherMSec)
				&& ObjectUtility.Equals(_timingScriptMSec, other._timingScriptMSec)
				&& ObjectUtility.Equals(_timingXmlMSec, other._timingXmlMSec);

			return result;
		}

		#region tests
		/// <summary>
		/// Default randomize ranges for tests, keyed by the public constants above. The version
		/// parameter defaults to CurrentVersionValue, and the timing ranges run from 1 to
		/// MaxRandomizeMsecTime.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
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
		private static readonly RandomizeParameter RandomizeTimingCssMSec = new RandomizeParameter(RandomizeTimingCssMSecKey, 1, MaxRandomizeMsecTime);
		private static readonly RandomizeParameter RandomizeTimingFlashMSec = new RandomizeParameter(RandomizeTimingFlashMSecKey, 1, MaxRandomizeMsecTime);
		private static readonly RandomizeParameter RandomizeTimingFontMSec = new RandomizeParameter(RandomizeTimingFontMSecKey, 1, MaxRandomizeMsecTime);
		private static readonly RandomizeParameter RandomizeTimingHtmlMSec = new RandomizeParameter(RandomizeTimingHtmlMSecKey, 1, MaxRandomizeMsecTime);
		private static readonly RandomizeParameter RandomizeTimingImageMSec = new RandomizeParameter(RandomizeTimingImageMSecKey, 1, MaxRandomizeMsecTime);
		private static readonly RandomizeParameter RandomizeTimingMediaMSec = new RandomizeParameter(RandomizeTimingMediaMSecKey, 1, MaxRandomizeMsecTime);
		private static readonly RandomizeParameter RandomizeTimingOtherMSec = new RandomizeParameter(RandomizeTimingOtherMSecKey, 1, MaxRandomizeMsecTime);
		private static readonly RandomizeParameter RandomizeTimingScriptMSec = new RandomizeParameter(RandomizeTimingScriptMSecKey, 1, MaxRandomizeMsecTime);
		private static readonly RandomizeParameter RandomizeTimingXmlMSec = new RandomizeParameter(RandomizeTimingXmlMSecKey, 1, MaxRandomizeMsecTime);
		private static readonly RandomizeParameter RandomizeCountContentTypeCss = new RandomizeParameter(RandomizeCountContentTypeCssKey, 1, 20);
		private static readonly RandomizeParameter RandomizeCountContentTypeFlash = new RandomizeParameter(RandomizeCountContentTypeFlashKey, 0, 5);
		private static readonly RandomizeParameter RandomizeCountContentTypeFont = new RandomizeParameter(RandomizeCountContentTypeFontKey, 0, 0, 0, 1, 2, 3);
		private static readonly RandomizeParameter RandomizeCountContentTypeHtml = new RandomizeParameter(RandomizeCountContentTypeHtmlKey, 0, 5);
		private static readonly RandomizeParameter RandomizeCountContentTypeImage = new RandomizeParameter(RandomizeCountContentTypeImageKey, 1, 30);
		private static readonly RandomizeParameter RandomizeCountContentTypeMedia = new RandomizeParameter(RandomizeCountContentTypeMediaKey, 0, 105);
		private static readonly RandomizeParameter RandomizeCountContentTypeOther = new RandomizeParameter(RandomizeCountContentTypeOtherKey, 0, 5);
		private static readonly RandomizeParameter RandomizeCountContentTypeScript = new RandomizeParameter(RandomizeCountContentTypeScriptKey, 1, 20);
		private static readonly RandomizeParameter RandomizeCountContentTypeXml = new RandomizeParameter(RandomizeCountContentTypeXmlKey, 0, 5);
		private static readonly RandomizeParameter RandomizeCountRedirections = new RandomizeParameter(RandomizeCountRedirectionsKey, 0, 10);

		/// <summary>
		/// Fills the instance with test values: the version first, then the counts, then byte
		/// totals and timings for the version ranges that version supports. Values are drawn from
		/// the dictionary override or the static default.
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Clear resets every field and the flag, so nothing from an earlier state survives
			// into fields the chosen version does not populate.
			Clear();

			// The version is drawn before anything else because it decides which of the blocks
			// below run.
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

			byte version = Version;
			if (version > 1)
			{
				_countCached = RandomizeUtility.RandomByte(parameters, RandomizeCountCached);
				if (version > 2)
				{
					_countContentTypeFont = RandomizeUtility.RandomByte(parameters, RandomizeCountContentTypeFont);
					
					// Byte totals are generated only for types with a positive count. This gives
					// data whose binary round trip keeps every value, since the writer drops
					// totals when their count is zero.
					if (0 < _countContentTypeCss)
						_countBytesCss = RandomizeUtility.RandomUInt(parameters, RandomizeCountBytesCss);
					if (0 < _countContentTypeFlash)
						_countBytesFlash = RandomizeUtility.RandomUInt(parameters, RandomizeCountBytesFlash);
					if (0 < _countContentTypeFont)
						_countBytesFont = RandomizeUtility.RandomUInt(parameters, RandomizeCountBytesFont);
					if (0 < _countContentTypeHtml)
						_countBytesHtml = RandomizeUtility.RandomUInt(parameters, RandomizeCountBytesHtml);
					if (0 < _countContentTypeImage)
						_countBytesImage = RandomizeUtility.RandomUInt(parameters, RandomizeCountBytesImage);
					if (0 < _countContentTypeMedia)
						_countBytesMedia = RandomizeUtility.RandomUInt(parameters, RandomizeCountBytesMedia);
					if (0 < _countContentTypeOther)
						_countBytesOther = RandomizeUtility.RandomUInt(parameters, RandomizeCountBytesOther);
					if (0 < _countContentTypeScript)
						_countBytesScript = RandomizeUtility.RandomUInt(parameters, RandomizeCountBytesScript);
					if (0 < _countContentTypeXml)
						_countBytesXml = RandomizeUtility.RandomUInt(parameters, RandomizeCountBytesXml);

					if (version > 3)
					{
						// Timings use the same count gates as the byte totals and are generated
						// only from version 4 upward.
						if (0 < _countContentTypeCss)
							_timingCssMSec = RandomizeUtility.RandomUInt(parameters, RandomizeTimingCssMSec);
						if (0 < _countContentTypeFlash)
							_timingFlashMSec = RandomizeUtility.RandomUInt(parameters, RandomizeTimingFlashMSec);
						if (0 < _countContentTypeFont)
							_timingFontMSec = RandomizeUtility.RandomUInt(parameters, RandomizeTimingFontMSec);
						if (0 < _countContentTypeHtml)
							_timingHtmlMSec = RandomizeUtility.RandomUInt(parameters, RandomizeTimingHtmlMSec);
						if (0 < _countContentTypeImage)
							_timingImageMSec = RandomizeUtility.RandomUInt(parameters, RandomizeTimingImageMSec);
						if (0 < _countContentTypeMedia)
							_timingMediaMSec = RandomizeUtility.RandomUInt(parameters, RandomizeTimingMediaMSec);
						if (0 < _countContentTypeOther)
							_timingOtherMSec = RandomizeUtility.RandomUInt(parameters, RandomizeTimingOtherMSec);
						if (0 < _countContentTypeScript)
							_timingScriptMSec = RandomizeUtility.RandomUInt(parameters, RandomizeTimingScriptMSec);
						if (0 < _countContentTypeXml)
							_timingXmlMSec = RandomizeUtility.RandomUInt(parameters, RandomizeTimingXmlMSec);
					}
				}
			}
		}

		/// <summary>
		/// Adds one waterfall entry. Its redirect count is always added, with a cap at 255. A
		/// cached entry only increments the cached counter, while an uncached entry with a tag type
		/// increments that type's count and adds its bytes and load time.
		/// </summary>
		public void Apply(SyntheticNodeWaterfallMetric metric)
		{
			// The sum is computed in int before Math.Min, so 250 plus 10 gives 255 instead of
			// wrapping to 4.
			_countRedirections = (byte)Math.Min(byte.MaxValue, _countRedirections + metric.CountRedirectUrls);
			// The per-type and cached branches are exclusive: a cached entry adds nothing to the
			// per-type counts, bytes or timings.
			if (! metric.IsCachedAny)
			{
				var tagType = metric.TagType;
				// An uncached entry without a tag type adds only its redirections.
				if (tagType.HasValue)
				{
					// Bytes and time are cast to uint once and added to the running totals below.
					// These additions have no cap, unlike the count increments.
					uint countBytes = (uint)metric.GetTotalBytes();
					uint countTime = (uint)metric.LoadTimeMSecNormalizedFull;
					switch (tagType.Value)
					{
						case AvailableTagType.Image:
							// Counts stop at their type's maximum (32767 here, 255 for byte
							// counts), while the byte and timing totals keep accumulating.
							if (_countContentTypeImage < short.MaxValue) _countContentTypeImage++;
							_countBytesImage = _countBytesImage.GetValueOrDefault() + countBytes;
							_timingImageMSec = _timingImageMSec.GetValueOrDefault() + countTime;
							break;
						case AvailableTagType.Script:
							if (_countContentTypeScript < short.MaxValue) _countContentTypeScript++;
							_countBytesScript = _countBytesScript.GetValueOrDefault() + countBytes;
							_timingScriptMSec = _timingScriptMSec.GetValueOrDefault() + countTime;
							break;
						case AvailableTagType.Html:
							if (_countContentTypeHtml < byte.MaxValue) _countContentTypeHtml++;
							_countBytesHtml = _countBytesHtml.GetValueOrDefault() + countBytes;
							_timingHtmlMSec = _timingHtmlMSec.GetValueOrDefault() + countTime;
							break;
						case AvailableTagType.Css:
							if (_countContentTypeCss < byte.MaxValue) _countContentTypeCss++;
							_countBytesCss = _countBytesCss.GetValueOrDefault() + countBytes;
							_timingCssMSec = _timingCssMSec.GetValueOrDefault() + countTime;
							break;
						case AvailableTagType.Xml:
							if (_countContentTypeXml < byte.MaxValue) _countContentTypeXml++;
							_countBytesXml = _countBytesXml.GetValueOrDefault() + countBytes;
							_timingXmlMSec = _timingXmlMSec.GetValueOrDefault() + countTime;
							break;
						case AvailableTagType.Flash:
							if (_countContentTypeFlash < byte.MaxValue) _countContentTypeFlash++;
							_countBytesFlash = _countBytesFlash.GetValueOrDefault() + countBytes;
							_timingFlashMSec = _timingFlashMSec.GetValueOrDefault() + countTime;
							break;
						case AvailableTagType.Media:
							if (_countContentTypeMedia < byte.MaxValue) _countContentTypeMedia++;
							_countBytesMedia = _countBytesMedia.GetValueOrDefault() + countBytes;
							_timingMediaMSec = _timingMediaMSec.GetValueOrDefault() + countTime;
							break;
						case AvailableTagType.Font:
							if (_countContentTypeFont < byte.MaxValue) _countContentTypeFont++;
							_countBytesFont = _countBytesFont.GetValueOrDefault() + countBytes;
							_timingFontMSec = _timingFontMSec.GetValueOrDefault() + countTime;
							break;
						// Any tag type not listed above is counted as Other.
						default:
							if (_countContentTypeOther < byte.MaxValue) _countContentTypeOther++;
							_countBytesOther = _countBytesOther.GetValueOrDefault() + countBytes;
							_timingOtherMSec = _timingOtherMSec.GetValueOrDefault() + countTime;
							break;
					}
				}
			}
			else
			{
				// Capped increment: at 255 the counter stays at 255.
				_countCached = (byte)Math.Min(byte.MaxValue, _countCached + 1);
			}
		}

		/// <summary>
		/// Merges another instance into this one. Counters add with a cap at their type maximum,
		/// and byte totals and timings add only when the other side has a value. A null on this
		/// side starts from 0, so null plus 500 gives 500, and 200 plus null stays 200.
		/// </summary>
		public void Apply(HttpRequestStatsData stats)
		{
			// Example: 200 cached plus 100 cached gives 255, not 44, because the sum is capped
			// before the cast to byte.
			_countCached = (byte)Math.Min(byte.MaxValue, _countCached + stats._countCached);
			_countRedirections = (byte)Math.Min(byte.MaxValue, _countRedirections + stats._countRedirections);
			_countContentTypeImage = (short)Math.Min(short.MaxValue, _countContentTypeImage + stats._countContentTypeImage);
			_countContentTypeScript = (short)Math.Min(short.MaxValue, _countContentTypeScript + stats._countContentTypeScript);
			_countContentTypeHtml = (byte)Math.Min(byte.MaxValue, _countContentTypeHtml + stats._countContentTypeHtml);
			_countContentTypeCss = (byte)Math.Min(byte.MaxValue, _countContentTypeCss + stats._countContentTypeCss);
			_countContentTypeXml = (byte)Math.Min(byte.MaxValue, _countContentTypeXml + stats._countContentTypeXml);
			_countContentTypeFlash = (byte)Math.Min(byte.MaxValue, _countContentTypeFlash + stats._countContentTypeFlash);
			_countContentTypeMedia = (byte)Math.Min(byte.MaxValue, _countContentTypeMedia + stats._countContentTypeMedia);
			_countContentTypeFont = (byte)Math.Min(byte.MaxValue, _countContentTypeFont + stats._countContentTypeFont);
			_countContentTypeOther = (byte)Math.Min(byte.MaxValue, _countContentTypeOther + stats._countContentTypeOther);
			// Two null totals stay null, so merging never creates a value where neither side had
			// one.
			if (stats._countBytesCss.HasValue)
				_countBytesCss = _countBytesCss.GetValueOrDefault() + stats._countBytesCss.Value;
			if (stats._countBytesFlash.HasValue)
				_countBytesFlash = _countBytesFlash.GetValueOrDefault() + stats._countBytesFlash.Value;
			if (stats._countBytesFont.HasValue)
				_countBytesFont = _countBytesFont.GetValueOrDefault() + stats._countBytesFont.Value;
			if (stats._countBytesHtml.HasValue)
				_countBytesHtml = _countBytesHtml.GetValueOrDefault() + stats._countBytesHtml.Value;
			if (stats._countBytesImage.HasValue)
				_countBytesImage = _countBytesImage.GetValueOrDefault() + stats._countBytesImage.Value;
			if (stats._countBytesMedia.HasValue)
				_countBytesMedia = _countBytesMedia.GetValueOrDefault() + stats._countBytesMedia.Value;
			if (stats._countBytesOther.HasValue)
				_countBytesOther = _countBytesOther.GetValueOrDefault() + stats._countBytesOther.Value;
			if (stats._countBytesScript.HasValue)
				_countBytesScript = _countBytesScript.GetValueOrDefault() + stats._countBytesScript.Value;
			if (stats._countBytesXml.HasValue)
				_countBytesXml = _countBytesXml.GetValueOrDefault() + stats._countBytesXml.Value;
			if (stats._timingCssMSec.HasValue)
				_timingCssMSec = _timingCssMSec.GetValueOrDefault() + stats._timingCssMSec.Value;
			if (stats._timingFlashMSec.HasValue)
				_timingFlashMSec = _timingFlashMSec.GetValueOrDefault() + stats._timingFlashMSec.Value;
			if (stats._timingFontMSec.HasValue)
				_timingFontMSec = _timingFontMSec.GetValueOrDefault() + stats._timingFontMSec.Value;
			if (stats._timingHtmlMSec.HasValue)
				_timingHtmlMSec = _timingHtmlMSec.GetValueOrDefault() + stats._timingHtmlMSec.Value;
			if (stats._timingImageMSec.HasValue)
				_timingImageMSec = _timingImageMSec.GetValueOrDefault() + stats._timingImageMSec.Value;
			if (stats._timingMediaMSec.HasValue)
				_timingMediaMSec = _timingMediaMSec.GetValueOrDefault() + stats._timingMediaMSec.Value;
			if (stats._timingOtherMSec.HasValue)
				_timingOtherMSec = _timingOtherMSec.GetValueOrDefault() + stats._timingOtherMSec.Value;
			if (stats._timingScriptMSec.HasValue)
				_timingScriptMSec = _timingScriptMSec.GetValueOrDefault() + stats._timingScriptMSec.Value;
			if (stats._timingXmlMSec.HasValue)
				_timingXmlMSec = _timingXmlMSec.GetValueOrDefault() + stats._timingXmlMSec.Value;
		}

		/// <summary>
		/// Resets all statistics to zero or null and clears the serialization flag. The base
		/// Version is not touched, so an instance keeps its version across Clear.
		/// </summary>
		public void Clear()
		{
			// Clearing the flag removes the base comparison from Equals until the next binary or
			// array read.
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
			_countBytesCss = default(uint?);
			_countBytesFlash = default(uint?);
			_countBytesFont = default(uint?);
			_countBytesHtml = default(uint?);
			_countBytesImage = default(uint?);
			_countBytesMedia = default(uint?);
			_countBytesOther = default(uint?);
			_countBytesScript = default(uint?);
			_countBytesXml = default(uint?);
			_timingCssMSec = default(uint?);
			_timingFlashMSec = default(uint?);
			_timingFontMSec = default(uint?);
			_timingHtmlMSec = default(uint?);
			_timingImageMSec = default(uint?);
			_timingMediaMSec = default(uint?);
			_timingOtherMSec = default(uint?);
			_timingScriptMSec = default(uint?);
			_timingXmlMSec = default(uint?);
		}
		#endregion
	}
}
