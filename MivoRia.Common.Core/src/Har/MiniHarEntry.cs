using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using Regex = MivoRia.Common.Shared.SafeRegex.Regex;

namespace MivoRia.Common.Core.Har
{
    /// <summary>
    ///     This class represents a single entry in an HttpArchive (HAR). Each
    ///     instance represents a unique HTTP (or HTTPS) request/response. It's
    ///     an abbreviated version because it eliminates unnecessary elements of
    ///     the HAR such as granular timings.
    /// </summary>
    [CPDataContract(28)]
    [DataContract]
    [Serializable]
    public class MiniHarEntry : BaseVersionedData, ICloneable, IEquatable<MiniHarEntry>, IJsonReaderWriter, IJsonReaderWriterByteDictionary, IJsonReaderByteDictionary, IJsonWriterByteDictionary, IRandomize
    {
        #region Public Constants

        /// <summary>
        ///     Identifies the current version of this data
        ///     structure. This should be incremented each time
        ///     significant changes are made to this structure.
        /// </summary>
        public const byte CurrentVersionValue = 2;

        /// <summary>
        ///     Key used to access Version.
        /// </summary>
        public const string RandomizeVersionKey = "MiniHarEntry.Version";

        /// <summary>
        ///     Key used to access Flags.
        /// </summary>
        public const string RandomizeFlagsKey = "MiniHarEntry.Flags";

        /// <summary>
        ///     Key used to access HasPostData.
        /// </summary>
        public const string RandomizeHasPostDataKey = "MiniHarEntry.HasPostData";

        /// <summary>
        ///     Key used to access IsRedirecting.
        /// </summary>
        public const string RandomizeIsRedirectingKey = "MiniHarEntry.IsRedirecting";

        /// <summary>
        ///     Key used to access RequestHeaderAccept.
        /// </summary>
        public const string RandomizeRequestHeaderAcceptKey = "MiniHarEntry.RequestHeaderAccept";

        /// <summary>
        ///     Key used to access RequestHeaderAcceptEncoding.
        /// </summary>
        public const string RandomizeRequestHeaderAcceptEncodingKey = "MiniHarEntry.RequestHeaderAcceptEncoding";

        /// <summary>
        ///     Key used to access RequestHeaderAcceptLanguage.
        /// </summary>
        public const string RandomizeRequestHeaderAcceptLanguageKey = "MiniHarEntry.RequestHeaderAcceptLanguage";

        /// <summary>
        ///     Key used to access RequestHeaderCookie.
        /// </summary>
        public const string RandomizeRequestHeaderCookieKey = "MiniHarEntry.RequestHeaderCookie";

        /// <summary>
        ///     Key used to access RequestHeaderUserAgent.
        /// </summary>
        public const string RandomizeRequestHeaderUserAgentKey = "MiniHarEntry.RequestHeaderUserAgent";

        /// <summary>
        ///     Key used to access PostData.
        /// </summary>
        public const string RandomizePostDataKey = "MiniHarEntry.PostData";

        /// <summary>
        ///     Key used to access UrlHost.
        /// </summary>
        public const string RandomizeUrlHostKey = "MiniHarEntry.UrlHost";

        /// <summary>
        ///     Key used to access UrlPath.
        /// </summary>
        public const string RandomizeUrlPathKey = "MiniHarEntry.UrlPath";

        #endregion

        #region Internal Constants

        // Versioning...
        // ---------------
        // Both binary formats (for persistence, and for over-the-
        // wire agent/server communications) and json formats
        // (for user interface) contain the version number of the
        // instrumentation (this.CurrentVersion).  Take care when
        // changing the implementation to handle the possibility
        // that the object being read may be from a previous version
        // and not contain certain expected elements, where
        // this.CurrentVersion > version, where "version" is the
        // version number read from the format.

        internal const string JsonKeyFlags = "flg";
        internal const string JsonKeyIndexedHost = "idxHost";
        internal const string JsonKeyIndexedRequestHeaders = "idxReqHdr";
        internal const string JsonKeyPostData = "post";
        internal const string JsonKeyRedirection = "redir";
        internal const string JsonKeyRequestHeaders = "reqHdrs";
        internal const string JsonKeyUrl = "url";

        #endregion

        #region Private Constants

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// The values are weighted by repetition: 0 appears 7 times out of 12, so most random
        /// entries have no flags set.
        /// </summary>
        private static readonly RandomizeParameter RandomizeFlags = new RandomizeParameter(RandomizeFlagsKey, 0, 0, 0, 4, 0, 0, 1, 2, 0, 0, 5, 6);
        private static readonly RandomizeParameter RandomizeHasPostData = new RandomizeParameter(RandomizeHasPostDataKey, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeIsRedirecting = new RandomizeParameter(RandomizeIsRedirectingKey, 0, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeRequestHeaderAccept = new RandomizeParameter(RandomizeRequestHeaderAcceptKey, "*/*", "text/html", "text/css", "application/xml", string.Empty);
        private static readonly RandomizeParameter RandomizeRequestHeaderAcceptEncoding = new RandomizeParameter(RandomizeRequestHeaderAcceptEncodingKey, "gzip", "gzip,deflate", "deflate", "gzip,deflate,sdch", string.Empty);
        private static readonly RandomizeParameter RandomizeRequestHeaderAcceptLanguage = new RandomizeParameter(RandomizeRequestHeaderAcceptLanguageKey, "en-US", "en-GB", "en-CA", "en-AU", string.Empty);
        private static readonly RandomizeParameter RandomizeRequestHeaderCookie = new RandomizeParameter(RandomizeRequestHeaderCookieKey, "cookie1:key1=value1", "cookie2:key2=value2", "cookie3:key3=value3", string.Empty, string.Empty, string.Empty);
        /// <summary>
        /// Random User-Agent numbers are drawn from the range 0 to 5.
        /// </summary>
        private static readonly RandomizeParameter RandomizeRequestHeaderUserAgent = new RandomizeParameter(RandomizeRequestHeaderUserAgentKey, 0L, 5L);
        private static readonly RandomizeParameter RandomizePostData = new RandomizeParameter(RandomizePostDataKey, "abc=123&def=456", "ghi=987", "jkl=654&mno=321", "pqr=000&stuv=111&wxyz=222");
        private static readonly RandomizeParameter RandomizeUrlHost = new RandomizeParameter(RandomizeUrlHostKey, "abc", "def", "ghi", "jkl", "mno", "pqr", "stuv", "wxyz");
        /// <summary>
        /// Random URL paths are drawn from the three-digit range 100 to 999.
        /// </summary>
        private static readonly RandomizeParameter RandomizeUrlPath = new RandomizeParameter(RandomizeUrlPathKey, 100L, 999L);

        /// <summary>
        ///     Key used in JSON dictionaries for storing Flags
        /// </summary>
        private const byte ByteKeyFlags = 1;
        /// <summary>
        ///     Key used in JSON dictionaries for storing IndexedHost
        /// </summary>
        private const byte ByteKeyIndexedHost = 2;
        /// <summary>
        ///     Key used in JSON dictionaries for storing IndexedRequestHeaders
        /// </summary>
        private const byte ByteKeyIndexedRequestHeaders = 3;
        /// <summary>
        ///     Key used in JSON dictionaries for storing PostData
        /// </summary>
        private const byte ByteKeyPostData = 4;
        /// <summary>
        ///     Key used in JSON dictionaries for storing Redirection
        /// </summary>
        private const byte ByteKeyRedirection = 5;
        /// <summary>
        ///     Key used in JSON dictionaries for storing RequestHeaders
        /// </summary>
        private const byte ByteKeyRequestHeaders = 6;
        /// <summary>
        ///     Key used in JSON dictionaries for storing Url
        /// </summary>
        private const byte ByteKeyUrl = 7;

        /// <summary>
        /// Captures the header name before the colon and requires at least one non-space character
        /// after it.
        /// </summary>
        private static readonly Regex RegexHeaderKey = new Regex(@"^(\S+):\s*\S", RegexOptions.Compiled);

        #endregion

        #region Private Variables

        private byte[] _postData;
        private short? _indexedHost;
        private short? _indexedRequestHeaders;
        private string _requestHeaders;
        private string _url;
        private MiniHarEntry _redirection;
        private MiniHarEntryFlags _flags;
        private bool _isScript;
        private DateTime _startTimeUtc;
        private int _totalTimeMSec;
        private string _host;

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets current data.
        /// </summary>
        /// <value>Current data.</value>
        [CPMember(1)]
        [DataMember]
        public MiniHarEntryFlags Flags
        {
            get
            {
                return this._flags;
            }
            set
            {
                this._flags = value;
            }
        }

        /// <summary>
        ///     Gets instance of lookup host.
        /// </summary>
        /// <value>Instance of lookup host.</value>
        [CPMember(2)]
        [DataMember]
        public short? IndexLookupHost
        {
            get
            {
                return this._indexedHost;
            }
            set
            {
                this._indexedHost = value;
            }
        }

        /// <summary>
        ///     Gets instance of lookup request header.
        /// </summary>
        /// <value>Instance of lookup request header.</value>
        [CPMember(3)]
        [DataMember]
        public short? IndexLookupRequestHeaders
        {
            get
            {
                return this._indexedRequestHeaders;
            }
            set
            {
                this._indexedRequestHeaders = value;
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether this instance is blocking script
        /// </summary>
        ///
        /// <value>
        ///     true if this instance is blocking script.
        /// </value>
        public bool IsBlockingScript
        {
            get
            {
                // Bit 2 backs IsBlockingScript. The clear path uses the raw mask ~2, so it must
                // stay in step with the enum value.
                return (((int)this._flags & 2) > 0);
            }
            set
            {
                if (value)
                {
                    this._flags |= MiniHarEntryFlags.IsBlockingScript;
                }
                else
                {
                    this._flags &= (MiniHarEntryFlags)~2;
                }
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether this instance is HTTPS
        /// </summary>
        ///
        /// <value>
        ///     true if this instance is HTTPS.
        /// </value>
        public bool IsHttps
        {
            get
            {
                // Bit 4 is the HTTPS flag. Optimize overwrites it and Normalize reads it to
                // rebuild the scheme.
                return (((int)this._flags & 4) > 0);
            }
            set
            {
                if (value)
                {
                    this._flags |= MiniHarEntryFlags.IsHttps;
                }
                else
                {
                    this._flags &= (MiniHarEntryFlags)~4;
                }
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether this instance is root
        /// </summary>
        ///
        /// <value>
        ///     true if this instance is root.
        /// </value>
        public bool IsRoot
        {
            get
            {
                // Bit 1 marks the root entry.
                return (((int)this._flags & 1) > 0);
            }
            set
            {
                if (value)
                {
                    this._flags |= MiniHarEntryFlags.IsRoot;
                }
                else
                {
                    this._flags &= (MiniHarEntryFlags)~1;
                }
            }
        }

        /// <summary>
        ///     Gets instance of redirection.
        /// </summary>
        /// <value>Instance of redirection.</value>
        [CPMember(5)]
        [DataMember]
        public MiniHarEntry Redirection
        {
            get
            {
                return this._redirection;
            }
            set
            {
                this._redirection = value;
            }
        }

        /// <summary>
        ///     Gets instance of request headers.
        /// </summary>
        /// <value>Instance of request headers.</value>
        [CPMember(6, Max = 4096)]
        [DataMember]
        public string RequestHeaders
        {
            get
            {
                return this._requestHeaders;
            }
            set
            {
                // Headers are filtered before the 4096 limit is applied, so the limit counts only
                // the lines that were kept.
                ConfigParameter.SetMember(ref this._requestHeaders, ValidateRequestHeaders(value), 4096, "MiniHarEntry.RequestHeaders");
            }
        }

        /// <summary>
        ///     Gets instance of post data.
        /// </summary>
        /// <value>Instance of post data.</value>
        [CPMember(4, Max = 65535)]
        [DataMember]
        public byte[] PostData
        {
            get
            {
                return this._postData;
            }
            set
            {
                // Payloads of 65536 bytes or more are ignored and the old value stays. This
                // matches the CPMember maximum of 65535.
                if ((value == null) || (value.Length < 65536))
                {
                    this._postData = value;
                }
            }
        }

        /// <summary>
        ///     Gets instance of U r l.
        /// </summary>
        /// <value>Instance of U r l.</value>
        [CPMember(7, Max = 1024)]
        [DataMember]
        public string Url
        {
            get
            {
                return this._url;
            }
            set
            {
                ConfigParameter.SetMember(ref this._url, value, 1024, "MiniHarEntry.Url");
            }
        }

        /// <summary>
        ///     Gets the end time UTC.
        /// </summary>
        /// <value>The end time UTC.</value>
        public DateTime EndTimeUtc
        {
            get
            {
                // The end time is the start plus the duration. A start of 10:00:00.000 with 250 ms
                // gives 10:00:00.250.
                return this._startTimeUtc.AddMilliseconds(this._totalTimeMSec);
            }
        }

        /// <summary>
        ///     Gets the end time UTC of the entire MiniHar, including the
        ///     redirection.
        /// </summary>
        /// <value>The end time UTC of the entire MiniHar, including the
        ///     redirection.</value>
        public DateTime EndTimeUtcFull
        {
            get
            {
                // This follows the redirections to the last hop, so the end time covers the whole
                // chain.
                return GetFinalEntry().EndTimeUtc;
            }
        }

        /// <summary>
        ///     Gets the host of the URL if the URL is an HTTP or HTTPS URL.
        /// </summary>
        ///
        /// <value>
        ///     The host.
        /// </value>
        ///
        /// <remarks>
        ///     This is only set after this has been optimized.
        /// </remarks>
        public string Host
        {
            get
            {
                // Only Optimize sets this. It is null on new, copied or deserialized instances.
                return this._host;
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the URL/content type represents
        ///     a script
        /// </summary>
        ///
        /// <value>
        ///     true if this instance script, or if content type is application/x-javascript,
        ///     <para>
        ///     text/ecmascript, text/javascript, or text/javascript1.1.
        /// </para>
        /// </value>
        public bool IsScript
        {
            get
            {
                return this._isScript;
            }
            set
            {
                this._isScript = value;
            }
        }

        /// <summary>
        ///     Gets the start time UTC.
        /// </summary>
        ///
        /// <value>
        ///     The start time UTC.
        /// </value>
        public DateTime StartTimeUtc
        {
            get
            {
                return this._startTimeUtc;
            }
            set
            {
                this._startTimeUtc = value;
            }
        }

        /// <summary>
        ///     Gets the total time in milliseconds.
        /// </summary>
        ///
        /// <value>
        ///     The total time in milliseconds.
        /// </value>
        public int TotalTimeMSec
        {
            get
            {
                return this._totalTimeMSec;
            }
            set
            {
                this._totalTimeMSec = value;
            }
        }

        /// <summary>
        ///     Gets the current version.
        /// </summary>
        ///
        /// <value>
        ///     The current version.
        /// </value>
        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        #endregion

        #region Public Constructors

        /// <summary>
        ///     Constructor.
        /// </summary>
        public MiniHarEntry()
        {
            // No code by default.
        }

        /// <summary>
        ///     Constructor.
        /// </summary>
        ///
        /// <param name="request">
        ///     The HAR request to copy from.
        /// </param>
        public MiniHarEntry(HarRequest request)
        {
            if (request.Headers != null)
            {
                // Goes through the property so the headers are filtered and length-limited.
                this.RequestHeaders = request.Headers.HeaderInfo;
            }
            this.Url = request.Url;

            if (request.PostData != null)
            {
                HarPostDataParameterContainer container = request.PostData.Parameters;
                string args = (container != null) ? container.DataUrlEncoded : null;
                if (null != args)
                {
                    this.PostData = Encoding.UTF8.GetBytes(args);
                }
            }
        }

        /// <summary>
        ///     Constructor.
        /// </summary>
        ///
        /// <param name="requestHeaders">
        ///     The request headers.
        /// </param>
        /// <param name="url">
        ///     The URL.
        /// </param>
        /// <param name="flags">
        ///     The flags.
        /// </param>
        public MiniHarEntry(string requestHeaders, string url, MiniHarEntryFlags flags)
        {
            this.RequestHeaders = requestHeaders;
            this.Url = url;
            this._flags = flags;
        }

        /// <summary>
        ///     Copy constructor.
        /// </summary>
        ///
        /// <param name="copyFrom">
        ///     The MiniHarEntry to copy from.
        /// </param>
        public MiniHarEntry(MiniHarEntry copyFrom)
            : base(copyFrom)
        {
            this._flags = copyFrom._flags;
            this._indexedHost = copyFrom._indexedHost;
            this._indexedRequestHeaders = copyFrom._indexedRequestHeaders;
            // The post data array is shared with the source, not duplicated. The redirection
            // chain, however, is copied deeply. Host, timings and IsScript are not copied.
            this._postData = copyFrom._postData;
            this._requestHeaders = copyFrom._requestHeaders;
            this._url = copyFrom._url;

            if (copyFrom._redirection != null)
            {
                // The redirection is cloned through this constructor, so the copy's chain is
                // independent of the source.
                this._redirection = new MiniHarEntry(copyFrom._redirection);
            }
        }

        #endregion

        #region Public Static C# Only Function

        /// <summary>
        ///     This function is used to get all the parameters that apply
        ///     for a given instrumentation version.
        /// </summary>
        ///
        /// <param name="version">
        ///     The version of the agent.
        /// </param>
        ///
        /// <param name="parameters">
        ///     A key-value collection to remove any parameters that aren't
        ///     applicable to the version.
        /// </param>
        ///
        /// <returns>
        ///     A key-value collection of all applicable parameters.
        /// </returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        ///     Query if 'contentType' is content type script.
        /// </summary>
        ///
        /// <param name="contentType">
        ///     Type of the content.
        /// </param>
        ///
        /// <returns>
        ///     true if content type script, false if not.
        /// </returns>
        public static bool IsContentTypeScript(string contentType)
        {
            const StringComparison invariantCultureCompare = StringComparison.Ordinal;

            bool isContentTypeScript = false;
            string type = null;
            string subtype = null;

            #region Split on '/'.

            // LastIndexOf is used so that a '/' inside the subtype, such as in a parameter value,
            // does not split the type early. The delimiter must have at least one character on
            // each side.
            int delimiter = (contentType != null) ? contentType.LastIndexOf('/') : -1;
            if ((0 < delimiter) && (delimiter < contentType.Length - 1))
            {
                type = contentType.Substring(0, delimiter).ToLowerInvariant();
                subtype = contentType.Substring(delimiter + 1).ToLowerInvariant();

                #region Strip off any ';[;]' attributes.

                // A leading ';' at position 0 is not stripped. Only parameters after a non-empty
                // subtype are removed, for example "javascript; charset=utf-8" becomes
                // "javascript".
                delimiter = subtype.IndexOf(';');
                if (0 < delimiter)
                {
                    subtype = subtype.Substring(0, delimiter).Trim();
                }

                #endregion

                #region Determine if script.

                if (type.Equals("text"))
                {
                    // "x-component" under text/ is treated as script as well.
                    if (subtype.IndexOf("script", invariantCultureCompare) >= 0 || subtype.Equals("x-component"))
                    {
                        isContentTypeScript = true;
                    }
                }
                else if (type.Equals("application"))
                {
                    // A subtype that starts with "json" counts as script under application/. One
                    // that merely contains "json" does not. Any subtype containing "script"
                    // counts, for example "x-javascript".
                    if (subtype.IndexOf("script", invariantCultureCompare) >= 0 || subtype.IndexOf("json", invariantCultureCompare) == 0)
                    {
                        isContentTypeScript = true;
                    }
                }

                #endregion
            }

            #endregion

            return isContentTypeScript;
        }

        /// <summary>
        ///     Validates the request headers by removing all headers
        ///     that are not allowed, and returning null if no headers are
        ///     left.
        /// </summary>
        ///
        /// <param name="headers">
        ///     The request headers.
        /// </param>
        ///
        /// <returns>
        ///     Null if there are no headers, otherwise a string with the headers.
        /// </returns>
        public static string ValidateRequestHeaders(string headers)
        {
            if (string.IsNullOrEmpty(headers))
            {
                return null;
            }

            var validatedHeaders = new List<string>();
            // Splitting on '\n' and trimming each line also handles "\r\n" line endings.
            var lines = headers.Split('\n');
            var count = lines.Length;

            for (int i = 0; i < count; i++)
            {
                var line = lines[i].Trim();
                // A line is kept only if it has a non-space name, a colon, and a non-empty value.
                // Lines without a value are dropped.
                var match = RegexHeaderKey.Match(line);
                if (match.Success)
                {
                    var key = match.Groups[1].ToString();
                    // Connection headers are always dropped, whatever their case.
                    if (!string.Equals(key, "connection", StringComparison.OrdinalIgnoreCase))
                    {
                        validatedHeaders.Add(line);
                    }
                }
            }

            var count2 = validatedHeaders.Count;
            // The result is null, not an empty string, when nothing survives, so callers can test
            // for absence with a null check.
            return count2 > 0
                ? string.Join("\n", validatedHeaders.ToArray())
                : null;
        }

        #endregion

        #region Public Functions

        /// <summary>
        ///     Clones this object.
        /// </summary>
        ///
        /// <returns>
        ///     An object.
        /// </returns>
        public object Clone()
        {
            return new MiniHarEntry(this);
        }

        /// <summary>
        ///     Writes the data to a binary writer.
        /// </summary>
        ///
        /// <param name="writer">
        ///     The writer.
        /// </param>
        public override void Write(BinaryWriter writer)
        {
            // See notes at the top of this file about changing
            // the version number and the data format.

            base.Write(writer);

            // Field order here must match Read exactly. The flags are narrowed to a single byte,
            // so flag bits above 0xFF are lost.
            writer.Write((byte) this._flags);
            writer.WriteVarString2(this._url);
            writer.WriteVarString2(this._requestHeaders);
            writer.WriteVarBinary4(this._postData);
            writer.WriteObject(this._redirection);
            byte action = this.Version;
            // The index fields exist only from version 2 onward. Version is the value of this
            // instance, not CurrentVersion, so older data written as version 1 leaves them out.
            if (action > 1)
            {
                writer.WriteNullable(this._indexedHost);
                writer.WriteNullable(this._indexedRequestHeaders);
            }

            // ALWAYS call WriteEndOfRecord().

            writer.WriteEndOfRecord();
        }

        /// <summary>
        ///     Reads the data from a binary reader.
        /// </summary>
        ///
        /// <param name="reader">
        ///     The reader.
        /// </param>
        public override void Read(BinaryReader reader)
        {
            // See notes at the top of this file about changing
            // the version number and the data format.

            base.Read(reader);

            this._flags = (MiniHarEntryFlags) reader.ReadByte();
            reader.ReadVarString2(ref this._url);
            reader.ReadVarString2(ref this._requestHeaders);
            // Post data is read after the headers to keep the same order as Write.
            reader.ReadVarBinary4(ref this._postData, true);
            reader.ReadObject(ref this._redirection, false);

            // Version was set by base.Read, so version 1 data stops before the index fields and
            // they keep their earlier values.
            byte action = this.Version;
            if (action > 1)
            {
                reader.ReadNullable(out this._indexedHost);
                reader.ReadNullable(out this._indexedRequestHeaders);
            }

            // ALWAYS call reader.ReadEndOfRecord().

            reader.ReadEndOfRecord();
        }

        /// <summary>
        ///     Writes the data to a JSON writer.
        /// </summary>
        ///
        /// <param name="writer">
        ///     The writer.
        /// </param>
        public void Write(out JsonObject writer)
        {
            // See notes at the top of this file about changing
            // the version number and the data format.
            var dictionary = new Dictionary<string, JsonObject>(5);
            writer = new JsonObject(dictionary);
            // Empty or default members are left out entirely. Read treats a missing key as null or
            // None, so the round-trip stays the same.
            if (!string.IsNullOrEmpty(this._requestHeaders))
            {
                dictionary[JsonKeyRequestHeaders] = new JsonObject(this._requestHeaders);
            }

            if (this._indexedHost.HasValue)
            {
                dictionary[JsonKeyIndexedHost] = new JsonObject((long) this._indexedHost.Value);
            }

            if (this._indexedRequestHeaders.HasValue)
            {
                dictionary[JsonKeyIndexedRequestHeaders] = new JsonObject((long) this._indexedRequestHeaders.Value);
            }

            if (!string.IsNullOrEmpty(this._url))
            {
                dictionary[JsonKeyUrl] = new JsonObject(this._url);
            }

            if (this._flags != MiniHarEntryFlags.None)
            {
                // The flags are narrowed to a byte before widening, to match the byte stored in
                // the binary format.
                dictionary[JsonKeyFlags] = new JsonObject((long) (byte) this._flags);
            }

            if (this._postData != null)
            {
                dictionary[JsonKeyPostData] = new JsonObject(Convert.ToBase64String(this._postData));
            }

            if (this._redirection != null)
            {
                dictionary[JsonKeyRedirection] = JsonObject.ConvertObjectToJsonObject(this._redirection);
            }
        }

        /// <summary>
        ///     Reads the data from a JSON reader.
        /// </summary>
        ///
        /// <param name="reader">
        ///     The reader.
        /// </param>
        public void Read(JsonObject reader)
        {
            // Clear resets every serialized field first, so keys missing from the JSON leave them
            // null or None. Start time, total time and host are not reset.
            this.Clear();
            JsonObject jsonObject;
            var dictionary = reader.DictionaryObject;
            if (null != dictionary)
            {
                if (dictionary.TryGetValue(JsonKeyRequestHeaders, out jsonObject))
                {
                    // Going through the property re-filters the headers and applies the 4096
                    // limit. The byte-dictionary Read assigns the field directly and skips both.
                    this.RequestHeaders = jsonObject.StringObject;
                }

                if (dictionary.TryGetValue(JsonKeyIndexedHost, out jsonObject))
                {
                    // A JSON integer outside the short range wraps when cast.
                    this._indexedHost = (short) jsonObject.IntegerObject;
                }

                if (dictionary.TryGetValue(JsonKeyIndexedRequestHeaders, out jsonObject))
                {
                    this._indexedRequestHeaders = (short) jsonObject.IntegerObject;
                }

                if (dictionary.TryGetValue(JsonKeyUrl, out jsonObject))
                {
                    this.Url = jsonObject.StringObject;
                }

                if (dictionary.TryGetValue(JsonKeyFlags, out jsonObject))
                {
                    this._flags = (MiniHarEntryFlags) jsonObject.IntegerObject;
                }

                // Post data is read only when it is a string, since Write stores it as base64.
                if (dictionary.TryGetValue(JsonKeyPostData, out jsonObject) && jsonObject.IsString)
                {
                    // Post data goes through the property, so a decoded payload of 65536 bytes or
                    // more is dropped and the field stays null.
                    this.PostData = Convert.FromBase64String(jsonObject.StringObject);
                }

                if (dictionary.TryGetValue(JsonKeyRedirection, out jsonObject))
                {
                    JsonObject.ConvertJsonObjectToObject(jsonObject, ref this._redirection);
                }
            }
        }

        /// <summary>
        ///     Writes the data to a JSON byte-key dictionary.
        /// </summary>
        ///
        /// <param name="writer">
        ///     [in] Instance of a byte-key JSON dictionary.
        /// </param>
        public void Write(IDictionary<byte, JsonObject> writer)
        {
            // See notes at the top of this file about changing
            // the version number and the data format.

            new JsonSerializationByteBuilder(writer)
                .AddEntry(ByteKeyRequestHeaders, this._requestHeaders)
                .AddEntry(ByteKeyIndexedHost, this._indexedHost)
                .AddEntry(ByteKeyIndexedRequestHeaders, this._indexedRequestHeaders)
                .AddEntry(ByteKeyUrl, this._url)
                .AddEntry(ByteKeyFlags, (long) this._flags)
                .AddEntry(ByteKeyPostData, this._postData)
                .AddEntry(ByteKeyRedirection, (IJsonWriterByteDictionary) this._redirection);
        }

        /// <summary>
        ///     Reads the data from a JSON byte-key dictionary.
        /// </summary>
        ///
        /// <param name="reader">
        ///     [in] Instance of a byte-key JSON dictionary.
        /// </param>
        public void Read(IDictionary<byte, JsonObject> reader)
        {
            var assigner = new JsonByteDeserializer(reader);
            // Unlike the JSON Read, this does not clear first. The values go straight into the
            // fields, so there is no header filtering and no length limit.
            this._requestHeaders = assigner.GetString(ByteKeyRequestHeaders);
            this._indexedHost = assigner.GetShortNullable(ByteKeyIndexedHost);
            this._indexedRequestHeaders = assigner.GetShortNullable(ByteKeyIndexedRequestHeaders);
            this._url = assigner.GetString(ByteKeyUrl);
            // Flags are read as a byte. Write stores them as a long, so values above 0xFF do not
            // round-trip.
            this._flags = (MiniHarEntryFlags) assigner.GetByte(ByteKeyFlags);
            this._postData = assigner.GetBinary(ByteKeyPostData);
            this._redirection = assigner.GetObject<MiniHarEntry>(ByteKeyRedirection);
        }

        /// <summary>
        ///     Determines if the contents of this data, treated
        ///     as a managed type, are equal to the contents of
        ///     "other". The version number is not compared.
        /// </summary>
        ///
        /// <param name="other">
        ///     The other to compare this instance with.
        /// </param>
        ///
        /// <returns>
        ///     true if both this object, and "other" have
        ///     the exact same contents.
        /// </returns>
        public bool Equals(MiniHarEntry other)
        {
            bool equals = false;
            // Post data is compared by its base64 text, which is equivalent to comparing the
            // bytes. Start time, total time, host and IsScript are not compared, and neither is
            // the version. `other` must not be null.
            if
                 (
                    string.Equals(this._requestHeaders, other._requestHeaders) &&
                    string.Equals(this._url, other._url) &&
                    (
                        (null == this._postData && null == other._postData) ||
                        (null != this._postData && null != other._postData &&
                        string.Equals(Convert.ToBase64String(this._postData), Convert.ToBase64String(other._postData)))
                    ) &&
                    this._flags.Equals(other._flags) &&
                    (
                        (!this._indexedHost.HasValue && !other._indexedHost.HasValue) ||
                        (this._indexedHost.HasValue && other._indexedHost.HasValue &&
                        this._indexedHost.Value.Equals(other._indexedHost.Value))
                    ) &&
                    (
                        (!this._indexedRequestHeaders.HasValue && !other._indexedRequestHeaders.HasValue) ||
                        (this._indexedRequestHeaders.HasValue && other._indexedRequestHeaders.HasValue &&
                        this._indexedRequestHeaders.Value.Equals(other._indexedRequestHeaders.Value))
                    ) &&
                    ObjectUtility.Equals(this._redirection, other._redirection)
                )
            {
                equals = true;
            }
            return equals;
        }

        /// <summary>
        ///     Gets a header for monitor data.
        /// </summary>
        ///
        /// <param name="format">
        ///     Dictates how text should be formatted.
        /// </param>
        ///
        /// <returns>
        ///     A header as a safe string.
        /// </returns>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Table()
                    .Tr()
                    .Th("URL", "left")
                    .Th("Flags", "left")
                    .Th("Headers", "left")
                    .Th("Post-Data", "left")
                    .Th("Redirection", "left")
                    .TrEnd();

            return writer.ToString();
        }

        /// <summary>
        ///     Gets content for monitor data.
        /// </summary>
        ///
        /// <param name="format">
        ///     Dictates how text should be formatted.
        /// </param>
        ///
        /// <returns>
        ///     Content as a safe string.
        /// </returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            // When a host index is present, the index number is shown in front of the remaining
            // path instead of the host name.
            var url = (_indexedHost.HasValue ? string.Format(CultureInfo.InvariantCulture, 
                "{0} + /", _indexedHost.Value) : string.Empty) + _url;
            writer.Tr()
                    .Td(HtmlUtility.Nobr(System.Net.WebUtility.HtmlEncode(url) ?? "&nbsp;"))
                    .Td(_flags)
                    .Td(_indexedRequestHeaders.HasValue ? _indexedRequestHeaders.Value.ToString(CultureInfo.InvariantCulture) :
                            !string.IsNullOrEmpty(this._requestHeaders) ? System.Net.WebUtility.HtmlEncode(this._requestHeaders).Replace("\n", "<br/>") : "&nbsp;")
                    .Td(null != this._postData ? System.Net.WebUtility.HtmlEncode(Encoding.UTF8.GetString(this._postData)).Replace("\n", "<br/>") : "&nbsp;")
                    .Td(null != this._redirection ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, this._redirection) : "&nbsp;")
                    .TrEnd();
            return writer.ToString();
        }

        /// <summary>
        ///     Randomize data for this entry.
        /// </summary>
        ///
        /// <param name="parameters">
        ///     [in] Randomize parameters.
        /// </param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            this.Clear();

            // The version is randomized too, so the test data covers the binary layouts with and
            // without the index fields.
            this.Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            this._flags = (MiniHarEntryFlags)RandomizeUtility.RandomByte(parameters, RandomizeFlags);

            var requestHeaders = new StringBuilder();
            var value = RandomizeUtility.RandomString(parameters, RandomizeRequestHeaderAccept);
            if (!string.IsNullOrEmpty(value))
            {
                requestHeaders.AppendFormat(CultureInfo.InvariantCulture, "Accept: {0}\n", value);
            }

            value = RandomizeUtility.RandomString(parameters, RandomizeRequestHeaderAcceptEncoding);
            if (!string.IsNullOrEmpty(value))
            {
                requestHeaders.AppendFormat(CultureInfo.InvariantCulture, "Accept-Encoding: {0}\n", value);
            }

            value = RandomizeUtility.RandomString(parameters, RandomizeRequestHeaderAcceptLanguage);
            if (!string.IsNullOrEmpty(value))
            {
                requestHeaders.AppendFormat(CultureInfo.InvariantCulture, "Accept-Language: {0}\n", value);
            }

            value = RandomizeUtility.RandomString(parameters, RandomizeRequestHeaderCookie);
            if (!string.IsNullOrEmpty(value))
            {
                requestHeaders.AppendFormat(CultureInfo.InvariantCulture, "Cookie: {0}\n", value);
            }

            // The User-Agent line is always added, so the header block is never empty and the
            // property keeps it.
            requestHeaders.AppendFormat(CultureInfo.InvariantCulture, "User-Agent: Mozilla {0}.0\n", RandomizeUtility.RandomByte(parameters, RandomizeRequestHeaderUserAgent));

            // Trim removes the final '\n' before the headers are filtered by the property.
            this.RequestHeaders = requestHeaders.ToString().Trim();

            this.Url = string.Format(
                CultureInfo.InvariantCulture,
                "http{0}://www.{1}.com/{2}",
                this.IsHttps ? "s" : string.Empty,
                RandomizeUtility.RandomString(parameters, RandomizeUrlHost),
                RandomizeUtility.RandomInt(parameters, RandomizeUrlPath));

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeIsRedirecting))
            {
                // Redirections are generated recursively. With a one-in-five chance for each hop,
                // the chains end quickly.
                this._redirection = RandomizeUtility.RandomizeObject<MiniHarEntry>(parameters);
            }

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasPostData))
            {
                // Post data is set on the field directly, skipping the size check. All the sample
                // strings are short.
                this._postData = Encoding.UTF8.GetBytes(RandomizeUtility.RandomString(parameters, RandomizePostData));
            }
        }

        /// <summary>
        ///     Gets the very final entry in a chain of redirects.
        /// </summary>
        ///
        /// <returns>
        ///     The final entry.
        /// </returns>
        public MiniHarEntry GetFinalEntry()
        {
            var entry = this;
            // This recurses once per hop, so a very long or cyclic redirection chain would
            // overflow the stack.
            if (null != this._redirection)
            {
                // ReSharper disable once TailRecursiveCall

                entry = this._redirection.GetFinalEntry();
            }
            return entry;
        }

        /// <summary>
        /// Clears this object.
        /// </summary>
        public void Clear()
        {
            // Only the serialized fields are reset. Host, timings and IsScript keep their values.
            this._flags = MiniHarEntryFlags.None;
            this._postData = null;
            this._redirection = null;
            this._requestHeaders = null;
            this._url = null;
            this._indexedHost = null;
            this._indexedRequestHeaders = null;
        }

        /// <summary>
        ///     Assigns the given entry. The entry is assumed to
        ///     only include three components: URL, Request ,
        ///     and Response.
        /// </summary>
        ///
        /// <param name="entry">
        ///     The HAR entry to copy.
        /// </param>
        /// <param name="dictionaryUrls">
        ///     A collection in which to record the URL for being used
        ///     to determine whether this entry is cached, or if it is a
        ///     redirection.
        /// </param>
        /// <param name="dictionaryUrlsRedirecting">
        ///     A collection in which to record the URLs that are being
        ///     redirected to for being used to determine whether this
        ///     entry is the result of a redirection.
        /// </param>
        /// <param name="isRedirect">
        ///     On exit, true if this entry is the target of a redirection
        ///     recorded by an earlier entry.
        /// </param>
        /// <param name="isCached">
        ///     On exit, if the URL was already recorded, isCached indicates
        ///     whether or not the current entry was cached because data
        ///     was defined but the send and wait times were both zero,
        ///     or because only decompressed data was defined.
        /// </param>
        ///
        /// <returns>
        ///     True if this object was successfully assigned.
        /// </returns>
        public bool Assign(HarEntry entry, IDictionary<string, MiniHarEntry> dictionaryUrls, IDictionary<string, MiniHarEntry> dictionaryUrlsRedirecting, out bool isRedirect, out bool isCached)
        {
            var request = entry.Request;
            var response = entry.Response;
            isRedirect = false;
            isCached = false;
            // IsScript is reset first, so a reused instance never keeps a stale value when
            // assignment fails.
            this._isScript = false;

            // Returning here leaves the out flags false and the URL unset.
            if (null == request || null == response)
            {
                return false;
            }

            this.Url = request.Url;

            Uri uri;
            // Only absolute http or https URLs are accepted. The URL has already been stored, so a
            // rejected entry still keeps it.
            if (!Uri.TryCreate(this._url, UriKind.Absolute, out uri) || uri.Scheme.IndexOf("http", StringComparison.OrdinalIgnoreCase) != 0)
            {
                return false;
            }

            this._startTimeUtc = entry.StartedDateTime;
            this._totalTimeMSec = entry.TotalTimeMSec;

            if (null != request.Headers)
            {
                this.RequestHeaders = request.Headers.HeaderInfo;
            }

            // The script check uses the response's Content-Type header.
            if (null != response.Headers)
            {
                this._isScript = IsContentTypeScript(HttpHeaderUtility.GetHeader("content-type", response.Headers.HeaderInfo));
            }

            if (null != request.PostData)
            {
                HarPostDataParameterContainer container = request.PostData.Parameters;
                string args = (container != null) ? container.DataUrlEncoded : null;
                if (null != args)
                {
                    this.PostData = Encoding.UTF8.GetBytes(args);
                }
            }

            MiniHarEntry mateUrl;
            // The assignment inside the condition also sets the out flag. If an earlier entry
            // announced a redirect to this URL, this entry is linked as that entry's redirection.
            if (isRedirect = dictionaryUrlsRedirecting.TryGetValue(this._url, out mateUrl))
            {
                mateUrl._redirection = this;
                // Each pending redirect target is consumed once. A later request to the same URL
                // is not linked again.
                dictionaryUrlsRedirecting.Remove(this._url);
            }

            // This check must run before the overwrite below, because it records whether the URL
            // was seen earlier. The dictionary then keeps the most recent entry for that URL.
            bool hasUrl = dictionaryUrls.ContainsKey(this._url);
            dictionaryUrls[this._url] = this;

            // Only a repeated URL can count as cached. Either it has content with zero send and
            // wait times, or it reports decompressed bytes but no transferred bytes.
            if (hasUrl && (((0 < response.ContentBytes || 0 < response.ContentBytesDecompressed) &&
                            entry.SendTimeMSec == 0 && entry.WaitTimeMSec == 0) ||
                           (response.ContentBytes == 0 && 0 < response.ContentBytesDecompressed)))
            {
                isCached = true;
            }

            var location = response.RedirectUrl;
            if (!string.IsNullOrEmpty(location))
            {
                // The redirect is recorded against its target, so the target entry links back when
                // it is assigned later. A later redirect to the same location replaces the earlier
                // one.
                dictionaryUrlsRedirecting[location] = this;
            }

            return true;
        }

        #endregion

        #region Internal Functions

        /// <summary>
        ///     Optimizes URLs, and request headers so common references
        ///     can share a common lookup array.
        /// </summary>
        ///
        /// <param name="dictionaryHosts">
        ///     URL to host dictionary.
        /// </param>
        /// <param name="dictionaryIndexedHosts">
        ///     Host to URL dictionary.
        /// </param>
        /// <param name="dictionaryRequestHeaders">
        ///     Reference to request header dictionary.
        /// </param>
        /// <param name="dictionaryIndexedRequestHeaders">
        ///     Request header to reference dictionary.
        /// </param>
        internal void Optimize(IDictionary<string, short> dictionaryHosts, IDictionary<short, string> dictionaryIndexedHosts, IDictionary<string, short> dictionaryRequestHeaders, IDictionary<short, string> dictionaryIndexedRequestHeaders)
        {
            // An entry that already holds either index has been optimized, and running again would
            // strip the host from a URL that has already lost it. The guard applies only to this
            // entry. The redirection chain is then skipped as well, because the return comes
            // before the recursive call.
            if (this._indexedHost.HasValue || this._indexedRequestHeaders.HasValue)
            {
                return;
            }

            // IsHttps is recomputed from the scheme on every optimization, so it overwrites any
            // HTTPS bit that came in with the flags. Normalize depends on this bit to rebuild the
            // scheme.
            this.IsHttps = false;
            if (this._url != null && this._url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                // The offset counts the "://" separator without checking it, so a URL starting
                // with "http" but not followed by "://" yields a host taken from the wrong
                // characters.
                int start = 7;
                if (this._url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    this.IsHttps = true;
                    start++;
                }
                var end = this._url.IndexOf('/', start);
                if (-1 == end)
                {
                    end = this._url.Length;
                }

                if (end > start)
                {
                    this._host = this._url.Substring(start, end - start).ToLowerInvariant();
                    // A URL that ends right after the host, or with a single trailing slash,
                    // leaves no remainder, so the stored URL becomes null. Normalize then rebuilds
                    // it with a trailing slash.
                    if (end + 1 < this._url.Length)
                    {
                        this._url = this._url.Substring(end + 1);
                    }
                    else
                    {
                        this._url = null;
                    }

                    short lookup;
                    if (!dictionaryHosts.TryGetValue(this._host, out lookup))
                    {
                        // The new index equals the number of hosts already recorded, so indexes
                        // run 0, 1, 2 in order of first appearance. The cast to short wraps once
                        // the table passes 32767 entries.
                        lookup = (short)dictionaryHosts.Count;
                        dictionaryHosts.Add(this._host, lookup);
                        // The reverse table is written in the same step so both dictionaries stay
                        // consistent. Normalize reads only this reverse table.
                        dictionaryIndexedHosts[lookup] = this._host;
                    }

                    this._indexedHost = lookup;
                }
            }

            if (!string.IsNullOrEmpty(this._requestHeaders))
            {
                short lookup;
                if (!dictionaryRequestHeaders.TryGetValue(this._requestHeaders, out lookup))
                {
                    // Request header blocks are shared by their exact text. Two blocks that differ
                    // only in order or whitespace get separate indexes.
                    lookup = (short)dictionaryRequestHeaders.Count;
                    dictionaryRequestHeaders.Add(this._requestHeaders, lookup);
                    dictionaryIndexedRequestHeaders[lookup] = this._requestHeaders;
                }

                this._indexedRequestHeaders = lookup;
                // After this the headers exist only as an index. Equals, Write and the monitor
                // output see the index rather than the text until Normalize restores it.
                this._requestHeaders = null;
            }

            if (this._redirection != null)
            {
                // The redirect chain shares the same lookup tables, so one host or header block
                // used across hops is stored once.
                this._redirection.Optimize(dictionaryHosts, dictionaryIndexedHosts, dictionaryRequestHeaders, dictionaryIndexedRequestHeaders);
            }
        }

        /// <summary>
        ///     Normalize indexed hosts, and request headers.
        /// </summary>
        ///
        /// <param name="dictionaryIndexedHosts">
        ///     Host to URL dictionary.
        /// </param>
        /// <param name="dictionaryIndexedRequestHeaders">
        ///     Request header to reference dictionary.
        /// </param>
        internal void Normalize(IDictionary<short, string> dictionaryIndexedHosts, IDictionary<short, string> dictionaryIndexedRequestHeaders)
        {
            string value;
            // The host index is cleared only when the lookup succeeds. An index missing from the
            // table leaves both the index and the bare path in place.
            if (this._indexedHost.HasValue && dictionaryIndexedHosts.TryGetValue(this._indexedHost.Value, out value))
            {
                var http = "http" + (this.IsHttps ? "s" : string.Empty) + "://";

                // Rebuilds "http[s]://host/path" from the stored remainder. A null remainder
                // formats as empty, so the result ends with "/".
                this._url = string.Format(CultureInfo.InvariantCulture, "{0}{1}/{2}", http, value, this._url);
                this._indexedHost = null;
            }
            // The header text comes back exactly as it was keyed in Optimize.
            if (this._indexedRequestHeaders.HasValue && dictionaryIndexedRequestHeaders.TryGetValue(this._indexedRequestHeaders.Value, out value))
            {
                this._requestHeaders = value;
                this._indexedRequestHeaders = null;
            }

            if (this._redirection != null)
            {
                this._redirection.Normalize(dictionaryIndexedHosts, dictionaryIndexedRequestHeaders);
            }
        }

        #endregion
    }
}
