/*
 * Classifies web resources into tag type ids and converts between those ids and one-letter keys. A
 * resource is classified first by its HTTP content type. When that gives UNKNOWN, the file
 * extension at the end of its URL is looked up in a table built once by the static constructor.
 * Other helpers say whether a type is parsable text or binary content, and object-typed wrappers
 * box and unbox the byte ids.
 */
using System;
using System.Collections.Generic;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common {
  public static class TagUtility {

    #region Static Properties
    /// <summary>
    /// Sizes the per-type arrays in TagFailureData, whose indexer accepts ids 0 through 8.
    /// </summary>
    public const byte MaxTagTypes = 9;

    /// <summary>
    /// These are the one-letter keys used by GetTagTypeFromKey and GetKeyFromTagType; only the five
    /// keys after TagUnknown map to a specific type.
    /// </summary>
    public const string TagUnknown = "u";
    public const string TagIFrame = "f";
    public const string TagImage = "i";
    public const string TagLink = "l";
    public const string TagScript = "s";
    public const string TagXHR = "x";

    #endregion Static Properties

    #region Static Constructors

    static TagUtility() {
      // Keys must be unique and lowercase. Add throws on a duplicate, which would fail type
      // initialization, and lookups lowercase the extension before searching.
      DictionaryExtensionToTagType = new Dictionary<string, byte>(extensionToTagTypeSize);
      DictionaryExtensionToTagType.Add("avi", (byte)AvailableTagType.MEDIA);
      DictionaryExtensionToTagType.Add("bmp", (byte)AvailableTagType.IMAGE);
      DictionaryExtensionToTagType.Add("css", (byte)AvailableTagType.CSS);
      DictionaryExtensionToTagType.Add("eot", (byte)AvailableTagType.FONT);
      DictionaryExtensionToTagType.Add("flv", (byte)AvailableTagType.FLASH);
      DictionaryExtensionToTagType.Add("fon", (byte)AvailableTagType.FONT);
      DictionaryExtensionToTagType.Add("gif", (byte)AvailableTagType.IMAGE);
      DictionaryExtensionToTagType.Add("htm", (byte)AvailableTagType.HTML);
      DictionaryExtensionToTagType.Add("html", (byte)AvailableTagType.HTML);
      DictionaryExtensionToTagType.Add("jpeg", (byte)AvailableTagType.IMAGE);
      DictionaryExtensionToTagType.Add("jpg", (byte)AvailableTagType.IMAGE);
      DictionaryExtensionToTagType.Add("js", (byte)AvailableTagType.SCRIPT);
      DictionaryExtensionToTagType.Add("json", (byte)AvailableTagType.SCRIPT);
      DictionaryExtensionToTagType.Add("movie", (byte)AvailableTagType.MEDIA);
      DictionaryExtensionToTagType.Add("mp+", (byte)AvailableTagType.MEDIA);
      DictionaryExtensionToTagType.Add("mp1", (byte)AvailableTagType.MEDIA);
      DictionaryExtensionToTagType.Add("mp2", (byte)AvailableTagType.MEDIA);
      DictionaryExtensionToTagType.Add("mp3", (byte)AvailableTagType.MEDIA);
      DictionaryExtensionToTagType.Add("mp4", (byte)AvailableTagType.MEDIA);
      DictionaryExtensionToTagType.Add("mpa", (byte)AvailableTagType.MEDIA);
      DictionaryExtensionToTagType.Add("mpg", (byte)AvailableTagType.MEDIA);
      DictionaryExtensionToTagType.Add("mpg4", (byte)AvailableTagType.MEDIA);
      DictionaryExtensionToTagType.Add("mpv", (byte)AvailableTagType.MEDIA);
      DictionaryExtensionToTagType.Add("ote", (byte)AvailableTagType.FONT);
      DictionaryExtensionToTagType.Add("otf", (byte)AvailableTagType.FONT);
      DictionaryExtensionToTagType.Add("png", (byte)AvailableTagType.IMAGE);
      DictionaryExtensionToTagType.Add("swf", (byte)AvailableTagType.FLASH);
      DictionaryExtensionToTagType.Add("tiff", (byte)AvailableTagType.IMAGE);
      DictionaryExtensionToTagType.Add("ttf", (byte)AvailableTagType.FONT);
      DictionaryExtensionToTagType.Add("txt", (byte)AvailableTagType.HTML);
      DictionaryExtensionToTagType.Add("woff", (byte)AvailableTagType.FONT);
      DictionaryExtensionToTagType.Add("xml", (byte)AvailableTagType.XML);
      DictionaryExtensionToTagType.Add("xsl", (byte)AvailableTagType.XML);
      DictionaryExtensionToTagType.Add("xslt", (byte)AvailableTagType.XML);
    }

    #endregion Static Constructors

    #region Static Methods
    /// <summary>
    /// Passes through ids strictly above UNKNOWN and up to XML in the enum's numeric order; any
    /// other id becomes UNKNOWN.
    /// </summary>
    public static byte ValidateTagTypeId(byte tagTypeId) {
      byte tagTypeIdOut = (byte)AvailableTagType.UNKNOWN;

      if((byte)AvailableTagType.UNKNOWN < tagTypeId
         && tagTypeId <= (byte)AvailableTagType.XML) tagTypeIdOut = tagTypeId;

      return tagTypeIdOut;
    }

    public static object GetTagTypeFromKeyObject(string key) {
      // Boxes the byte result, so the returned object unboxes only as byte.
      return GetTagTypeFromKey(key);
    }

    /// <summary>
    /// Null or unmatched keys, including TagUnknown, fall through to UNKNOWN. The iframe key maps
    /// to HTML, the link key to CSS and the XHR key to XML.
    /// </summary>
    public static byte GetTagTypeFromKey(string key) {
      AvailableTagType tagType = AvailableTagType.UNKNOWN;

      switch(key) {
      case TagImage:
        tagType = AvailableTagType.IMAGE;
        break;

      case TagIFrame:
        tagType = AvailableTagType.HTML;
        break;

      case TagLink:
        tagType = AvailableTagType.CSS;
        break;

      case TagScript:
        tagType = AvailableTagType.SCRIPT;
        break;

      case TagXHR:
        tagType = AvailableTagType.XML;
        break;
      }

      return (byte)tagType;
    }

    public static byte GetTagTypeFromTagMetric(SyntheticNodeWaterfallMetric metric) {
      byte tagTypeId = (byte)AvailableTagType.UNKNOWN;

      // The content type wins. The URL in metric.Name is consulted only when the content type is
      // null or classifies as UNKNOWN.
      if(metric.ContentType != null) tagTypeId = GetTagTypeFromContentType(metric.ContentType);

      if(tagTypeId == (byte)AvailableTagType.UNKNOWN) tagTypeId = GetTagTypeFromUrl(metric.Name);

      return tagTypeId;
    }

    /// <summary>
    /// The dot must have text on both sides, so '.png' or 'file.' skip the lookup. The text after
    /// the last dot is cut at the first '?' or '&amp;' only when at least two characters precede
    /// it. Trace: 'img/Logo.PNG?v=3' gives 'PNG?v=3'; '?' sits at 3, so the text is cut to 'PNG',
    /// lowered to 'png', and yields IMAGE.
    /// </summary>
    public static byte GetTagTypeFromUrl(string url) {
      byte tagType = (byte)AvailableTagType.UNKNOWN;

      if(!String.IsNullOrEmpty(url)) {
        string extension = null;
        // The last dot is used, so a dot inside the query string wins. For 'a.js?v=1.2' the text
        // looked up is '2', which misses.
        int index = url.LastIndexOf('.');
        if(0 < index && index < url.Length - 1) {
          // 'bleh?this.that&other'
          extension = url.Substring(index + 1); // 'blah?this.that&other'
          index = extension.IndexOfAny(StripPostExtensionChars); //       ^
          if(1 < index) extension = extension.Substring(0, index); // 'blah'

          // On a miss, TryGetValue overwrites tagType with 0, the default byte, rather than
          // keeping the initial UNKNOWN value.
          DictionaryExtensionToTagType.TryGetValue(extension.ToLowerInvariant(), out tagType);
        }
      }

      return tagType;
    }

    public static byte GetTagTypeFromContentType(string contentType) {
      AvailableTagType tagType = AvailableTagType.UNKNOWN;

      string contentTypePart1 = null;
      string contentTypePart2 = null;

      // A null content type yields index -1 and goes straight to UNKNOWN; otherwise the slash
      // needs text on both sides.
      int index = contentType?.LastIndexOf('/') ?? -1;
      if(0 < index &&
         index < contentType.Length - 1) {
        // application/javascript; charset=utf-8

        contentTypePart1 = contentType.Substring(0, index).ToLowerInvariant(); // e.g. = 'application'
        contentTypePart2 = contentType.Substring(index + 1).ToLowerInvariant(); // e.g. = 'javascript; charset=utf-8'

        // Parameters after ';' are dropped and the subtype is trimmed; without a ';' the subtype
        // is used as it stands.
        index = contentTypePart2.IndexOf(';');
        if(0 < index) contentTypePart2 = contentTypePart2.Substring(0, index).Trim(); // e.g. = 'javascript'

        if(contentTypePart1.Equals("image")) {                // e.g. = 'image/*'
          tagType = AvailableTagType.IMAGE;
        }
        else if(contentTypePart1.Equals("text")) {            // e.g. = 'text/*'
          if(contentTypePart2.Equals("css")) {                  // e.g. = 'text/css'
            tagType = AvailableTagType.CSS;
          }
          else if(contentTypePart2.Contains("script") ||        // e.g. = 'text/*script*'
                  contentTypePart2.Equals("x-component")) {     // e.g. = 'text/x-component'
            tagType = AvailableTagType.SCRIPT;
          }
          else if(contentTypePart2.StartsWith("xml")) {         // e.g. = 'text/xml'
            tagType = AvailableTagType.XML;
          }
          else if(contentTypePart2.Equals("html") ||            // e.g. = 'text/html'
                  contentTypePart2.Equals("plain")) {           // e.g. = 'text/plain'
            tagType = AvailableTagType.HTML;
          }
        }
        else if(contentTypePart1.Equals("application")) {     // e.g. = 'application/*'
          // Order matters here: 'script' and JSON are tested before the HTML and XML rules, and
          // 'xhtml' before '+xml', so 'application/xhtml+xml' becomes HTML rather than XML.
          if(contentTypePart2.Contains("script") ||             // e.g. = 'application/*script*'
             contentTypePart2.StartsWith("json") ||             // e.g. = 'application/json'
             contentTypePart2.EndsWith("+json")) {              // e.g. = 'application/geo+json'
            tagType = AvailableTagType.SCRIPT;
          }
          else if(contentTypePart2.StartsWith("xhtml") ||       // e.g. = 'application/xhtml+xml'
                  contentTypePart2.EndsWith("mpegurl")) {       // e.g. = 'application/capl-mpegurl'
            tagType = AvailableTagType.HTML;
          }
          else if(contentTypePart2.Equals("mp4") ||             // e.g. = 'application/mp4'
                  contentTypePart2.StartsWith("mpg")) {         // e.g. = 'application/mpg4'
            tagType = AvailableTagType.MEDIA;
          }
          else if(contentTypePart2.Equals("x-shockwave-flash")) { // e.g. = 'application/x-shockwave-flash'
            tagType = AvailableTagType.FLASH;
          }
          else if(contentTypePart2.StartsWith("xml") ||       // e.g. = 'application/xml'
                  contentTypePart2.EndsWith("+xml")) {       // e.g. = 'application/rss+xml'
            tagType = AvailableTagType.XML;
          }
          else if(contentTypePart2.StartsWith("font") ||        // e.g. = 'application/font'
                  contentTypePart2.StartsWith("x-font-") ||     // e.g. = 'application/x-font-ttf'
                  0 < contentTypePart2.IndexOf("-fontobject")) { // e.g. = 'application/vnd.ms-fontobject'
            // Reached for subtypes starting with 'font' or 'x-font-', or containing '-fontobject'
            // after at least one character, since IndexOf must be above 0.
            tagType = AvailableTagType.FONT;
          }
        }
        else if(contentTypePart1.Equals("audio")) {           // e.g. = 'audio/mp3'
          tagType = AvailableTagType.MEDIA;
        }
        else if(contentTypePart1.Equals("video")) {           // e.g. = 'video/mp4'
          // 'x-flv' is singled out as FLASH; every other video subtype is MEDIA.
          if(contentTypePart2.Equals("x-flv")) {                // e.g. = 'video/x-flv'
            tagType = AvailableTagType.FLASH;
          }
          else {
            tagType = AvailableTagType.MEDIA;
          }
        }
        else if(contentTypePart1.Equals("font")) {            // e.g. = 'font/woff'
          tagType = AvailableTagType.FONT;
        }
      }

      return (byte)tagType;
    }

    public static string GetKeyFromTagTypeObject(object tagType) {
      // The unboxing cast throws InvalidCastException unless tagType is a boxed byte, and
      // NullReferenceException on null.
      return GetKeyFromTagType((byte)tagType);
    }

    /// <summary>
    /// This reverses GetTagTypeFromKey for five types only. FLASH, MEDIA, FONT, UNKNOWN and
    /// out-of-range values all map to TagUnknown, so a round trip through the key loses those
    /// distinctions.
    /// </summary>
    public static string GetKeyFromTagType(byte tagType) {
      string key = string.Empty;

      switch((AvailableTagType)tagType) {
      case AvailableTagType.IMAGE:
        key = TagImage;
        break;

      case AvailableTagType.HTML:
        key = TagIFrame;
        break;

      case AvailableTagType.CSS:
        key = TagLink;
        break;

      case AvailableTagType.SCRIPT:
        key = TagScript;
        break;

      case AvailableTagType.XML:
        key = TagXHR;
        break;

      default:
        key = TagUnknown;
        break;
      }

      return key;
    }

    public static bool IsContentTypeImage(string contentType) {
      // A null content type casts 0 to the enum instead of calling the parser.
      AvailableTagType tagType = (AvailableTagType)((contentType != null) ? GetTagTypeFromContentType(contentType) : 0);

      return tagType == AvailableTagType.IMAGE;
    }

    public static bool IsContentTypeParsable(string contentType) {
      AvailableTagType tagType = (AvailableTagType)((contentType != null) ? GetTagTypeFromContentType(contentType) : 0);

      return IsTagTypeParsable(tagType);
    }

    /// <summary>
    /// Only the text-based types count as parsable: HTML, CSS, SCRIPT and XML.
    /// </summary>
    public static bool IsTagTypeParsable(AvailableTagType tagType) {
      bool isParsable = false;

      switch(tagType) {
      case AvailableTagType.HTML:
      case AvailableTagType.CSS:
      case AvailableTagType.SCRIPT:
      case AvailableTagType.XML:
        isParsable = true;
        break;
      }

      return isParsable;
    }

    public static bool IsContentTypeBinary(string contentType) {
      AvailableTagType tagType = (AvailableTagType)((contentType != null) ? GetTagTypeFromContentType(contentType) : 0);

      return IsTagTypeBinary(tagType);
    }

    /// <summary>
    /// UNKNOWN counts as binary, so unclassified content is not treated as parsable text.
    /// </summary>
    public static bool IsTagTypeBinary(AvailableTagType tagType) {
      bool isBinary = false;

      if(!IsTagTypeParsable(tagType)) {
        switch(tagType) {
        case AvailableTagType.UNKNOWN:
        case AvailableTagType.IMAGE:
        case AvailableTagType.FLASH:
        case AvailableTagType.MEDIA:
        case AvailableTagType.FONT:
          isBinary = true;
          break;
        }
      }

      return isBinary;
    }

    #endregion Static Methods

    #region Static Fields

    private const int extensionToTagTypeSize = 33;
    /// <summary>
    /// Filled once in the static constructor and only read afterwards; 33 is an initial capacity,
    /// not a limit.
    /// </summary>
    private static readonly Dictionary<string, byte> DictionaryExtensionToTagType;

    private const char stripPostExtensionAtChar = '?';
    private const char stripPostExtensionAmpChar = '&';
    /// <summary>
    /// These are the query separators that end the extension in GetTagTypeFromUrl.
    /// </summary>
    private static readonly char[] StripPostExtensionChars = { stripPostExtensionAtChar, stripPostExtensionAmpChar };

    #endregion Static Fields
  }
}
