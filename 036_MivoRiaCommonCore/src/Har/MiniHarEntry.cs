using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Har
{
	/// <summary>
	/// This is a simplified Har Entry type fro serialization. It contains less information than
	/// the HarEntry class to allow it to be serialized using the CP efficient binary serializer.
	/// </summary>
	[Serializable]
	[CPDataContract(28), DataContract]
	public class MiniHarEntry : BaseVersionedData, ICloneable, IEquatable<MiniHarEntry>, IJsonReaderWriter, IJsonReaderWriterByteDictionary, IRandomize
	{
		#region Constants...
		/// <summary>
		/// The current serialization version.
		/// </summary>
		public const byte CurrentVersionValue = 2;

		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 2);
		private static readonly RandomizeParameter RandomizeFlags = new RandomizeParameter(RandomizeFlagsKey, 0, 0, 0, 4, 0, 0, 1, 2, 0, 0, 5, 6);
		private static readonly RandomizeParameter RandomizeHasPostData = new RandomizeParameter(RandomizeHasPostDataKey, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1);
		private static readonly RandomizeParameter RandomizeIsRedirecting = new RandomizeParameter(RandomizeIsRedirectingKey, 0, 0, 0, 0, 1);
		private static readonly RandomizeParameter RandomizeRequestHeaderAccept = new RandomizeParameter(RandomizeRequestHeaderAcceptKey, "*/*", "text/html", "text/css", "application/xml", string.Empty);
		private static readonly RandomizeParameter RandomizeRequestHeaderAcceptEncoding = new RandomizeParameter(RandomizeRequestHeaderAcceptEncodingKey, "gzip", "gzip,deflate", "deflate", "gzip,deflate,sdch", string.Empty);
		private static readonly RandomizeParameter RandomizeRequestHeaderAcceptLanguage = new RandomizeParameter(RandomizeRequestHeaderAcceptLanguageKey, "en-US", "en-GB", "en-CA", "en-AU", string.Empty);
		private static readonly RandomizeParameter RandomizeRequestHeaderCookie = new RandomizeParameter(RandomizeRequestHeaderCookieKey, "cookie1:key1=value1", "cookie2:key2=value2", "cookie3:key3=value3", string.Empty, string.Empty, string.Empty);
		private static readonly RandomizeParameter RandomizeRequestHeaderUserAgent = new RandomizeParameter(RandomizeRequestHeaderUserAgentKey, 0L, 5L);
		private static readonly RandomizeParameter RandomizePostData = new RandomizeParameter(RandomizePostDataKey, "abc=123&def=456", "ghi=987", "jkl=654&mno=321", "pqr=000&stuv=111&wxyz=222");
		private static readonly RandomizeParameter RandomizeUrlHost = new RandomizeParameter(RandomizeUrlHostKey, "abc", "def", "ghi", "jkl", "mno", "pqr", "stuv", "wxyz");
		private static readonly RandomizeParameter RandomizeUrlPath = new RandomizeParameter(RandomizeUrlPathKey, 100L, 999L);
		private static readonly Regex RegexHeaderKey = new Regex("^(\\S+):\\s*\\S", RegexOptions.Compiled);
		internal const string JsonKeyFlags = "flg";
		internal const string JsonKeyIndexedHost = "idxHost";
		internal const string JsonKeyIndexedRequestHeaders = "idxReqHdr";
		internal const string JsonKeyPostData = "post";
		internal const string JsonKeyRedirection = "redir";
		internal const string JsonKeyRequestHeaders = "reqHdrs";
		internal const string JsonKeyUrl = "url";
		private const byte ByteKeyFlags = 1;
		private const byte ByteKeyIndexedHost = 2;
		private const byte ByteKeyIndexedRequestHeaders = 3;
		private const byte ByteKeyPostData = 4;
		private const byte ByteKeyRedirection = 5;
		private const byte ByteKeyRequestHeaders = 6;
		private const byte ByteKeyUrl = 7;
		/// <summary>
		/// Randomize Key(string): Mini-Har entry version. The following can be the values <see cref="RandomizeVersion"/>.
		/// </summary>
		public const string RandomizeVersionKey = "MiniHarEntry.Version";
		/// <summary>
		/// Randomize Key(string): Mini-Har entry flags. The following can be the values <see cref="RandomizeFlags"/>.
		/// </summary>
		public const string RandomizeFlagsKey = "MiniHarEntry.Flags";
		/// <summary>
		/// Randomize Key(string): Mini-Har entry has/does-not-have post data. The following can be the values <see cref="RandomizeHasPostData"/>.
		/// </summary>
		public const string RandomizeHasPostDataKey = "MiniHarEntry.HasPostData";
		/// <summary>
		/// Randomize Key(string): Mini-Har entry is/is-not redirecting. The following can be the values <see cref="RandomizeIsRedirecting"/>.
		/// </summary>
		public const string RandomizeIsRedirectingKey = "MiniHarEntry.IsRedirecting";
		/// <summary>
		/// Randomize Key(string): Mini-Har entry request header accept. The following can be the values <see cref="RandomizeRequestHeaderAccept"/>.
		/// </summary>
		public const string RandomizeRequestHeaderAcceptKey = "MiniHarEntry.RequestHeaderAccept";
		/// <summary>
		/// Randomize Key(string): Mini-Har entry request header accept encoding. The following can be the values <see cref="RandomizeRequestHeaderAcceptEncoding"/>.
		/// </summary>
		public const string RandomizeRequestHeaderAcceptEncodingKey = "MiniHarEntry.RequestHeaderAcceptEncoding";
		/// <summary>
		/// Randomize Key(string): Mini-Har entry request header accept language. The following can be the values <see cref="RandomizeRequestHeaderAcceptLanguage"/>.
		/// </summary>
		public const string RandomizeRequestHeaderAcceptLanguageKey = "MiniHarEntry.RequestHeaderAcceptLanguage";
		/// <summary>
		/// Randomize Key(string): Mini-Har entry request header cookie. The following can be the values <see cref="RandomizeRequestHeaderCookie"/>.
		/// </summary>
		public const string RandomizeRequestHeaderCookieKey = "MiniHarEntry.RequestHeaderCookie";
		/// <summary>
		/// Randomize Key(string): Mini-Har entry request header user agent. The following can be the values <see cref="RandomizeRequestHeaderUserAgent"/>.
		/// </summary>
		public const string RandomizeRequestHeaderUserAgentKey = "MiniHarEntry.RequestHeaderUserAgent";
		/// <summary>
		/// Randomize Key(string): Mini-Har entry post data. The following can be the values <see cref="RandomizePostData"/>.
		/// </summary>
		public const string RandomizePostDataKey = "MiniHarEntry.PostData";
		/// <summary>
		/// Randomize Key(string): Mini-Har entry url::host. The following can be the values <see cref="RandomizeUrlHost"/>.
		/// </summary>
		public const string RandomizeUrlHostKey = "MiniHarEntry.UrlHost";
		/// <summary>
		/// Randomize Key(string): Mini-Har entry url::path. The following can be the values <see cref="RandomizeUrlPath"/>.
		/// </summary>
		public const string RandomizeUrlPathKey = "MiniHarEntry.UrlPath";
		#endregion

		#region Private fields...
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

		#region Public members...
		/// <summary>
		/// The flags enumeration a enumeration serialized as a numeric. Downward compatible means most
		/// significant nuimberic bits can be added as we go forward. Less significant bits can't be changed
		/// or removed. The most significant bits can be removed. Zero means no flags to be set.
		/// The maximum value can be 255. Once we expand it in a downward compatible way, we need to increment
		/// the serialization version number.
		/// </summary>
		[CPMember(ByteKeyFlags)]
		[DataMember]
		public MiniHarEntryFlags Flags
		{
			get { return _flags; }
			set { _flags = value; }
		}

		/// <summary>
		/// This is the index used for looking up the host part of the url in the optimize dictionary.
		/// </summary>
		[CPMember(ByteKeyIndexedHost)]
		[DataMember]
		public short? IndexLookupHost
		{
			get { return _indexedHost; }
			set { _indexedHost = value; }
		}

		/// <summary>
		/// This is the index used for looking up the request headers in the optimize dictionary.
		/// </summary>
		[CPMember(ByteKeyIndexedRequestHeaders)]
		[DataMember]
		public short? IndexLookupRequestHeaders
		{
			get { return _indexedRequestHeaders; }
			set { _indexedRequestHeaders = value; }
		}

		/// <summary>
		/// Determines if the entry is only script and it blocks downloading.
		/// </summary>
		public bool IsBlockingScript
		{
			// A flag is set whenever its masked value is non-zero. Setting a flag changes only its
			// own bit.
			get { return 0 < (_flags & MiniHarEntryFlags.IsBlockingScript); }
			set { if (value) _flags |= MiniHarEntryFlags.IsBlockingScript; else _flags &= ~MiniHarEntryFlags.IsBlockingScript; }
		}

		/// <summary>
		/// Determines of the entry is for HTTPS.
		/// </summary>
		public bool IsHttps
		{
			get { return 0 < (_flags & MiniHarEntryFlags.IsHttps); }
			set { if (value) _flags |= MiniHarEntryFlags.IsHttps; else _flags &= ~MiniHarEntryFlags.IsHttps; }
		}

		/// <summary>
		/// Determines if the entry is only root. The root is the first entry in a page commonly the landing page.
		/// </summary>
		public bool IsRoot
		{
			get { return 0 < (_flags & MiniHarEntryFlags.IsRoot); }
			set { if (value) _flags |= MiniHarEntryFlags.IsRoot; else _flags &= ~MiniHarEntryFlags.IsRoot; }
		}

		/// <summary>
		/// If the entry is redirecting there can be another Mini-Har entry for the same page.
		/// </summary>
		[CPMember(ByteKeyRedirection)]
		[DataMember]
		public MiniHarEntry Redirection
		{
			get { return _redirection; }
			set { _redirection = value; }
		}

		/// <summary>
		/// THis is the request headers of the main requesting HTTP request.
		/// </summary>
		[CPMember(ByteKeyRequestHeaders, Max = 4 * 1024)]
		[DataMember]
		public string RequestHeaders
		{
			get { return _requestHeaders; }
			// Headers are cleaned before the length check, so the 4 KiB limit applies to the
			// cleaned text.
			set { ConfigParameter.SetMember(ref _requestHeaders, ValidateRequestHeaders(value), 4 * 1024, "MiniHarEntry.RequestHeaders"); }
		}

		/// <summary>
		/// This is the Post Data of a POST HTTP request.
		/// </summary>
		[CPMember(ByteKeyPostData, Max = 65535)]
		[DataMember]
		public byte[] PostData
		{
			get { return _postData; }
			// Arrays of 64 KiB or more are ignored without notice and the old value is kept, so a
			// too-large post body leaves the previous data in place.
			set { if (null == value || value.Length < (64 * 1024)) _postData = value; }
		}

		/// <summary>
		/// This is the url of the HTTP request.
		/// </summary>
		[CPMember(ByteKeyUrl, Max = 1024)]
		[DataMember]
		public string Url
		{
			get { return _url; }
			set { ConfigParameter.SetMember(ref _url, value, 1024, "MiniHarEntry.Url"); }
		}

		/// <summary>
		/// This is the calculated end time from the start time and the total time. This must be called after the Assign method
		/// because the Assign method initializes the StartTimeUtc and TotalTimeMSec properties.
		/// </summary>
		public DateTime EndTimeUtc
		{
			// This is only meaningful after Assign. A fresh or deserialized entry gives
			// DateTime.MinValue plus the total time, since neither timing field is serialized or
			// copied.
			get { return _startTimeUtc.AddMilliseconds(_totalTimeMSec); }
		}
		/// <summary>
		/// This is the calculated end time of the final entry in the sequence.
		/// </summary>
		public DateTime EndTimeUtcFull
		{
			// The redirect chain is followed to its end, so this is the end time of the last hop.
			get { return GetFinalEntry().EndTimeUtc; }
		}

		/// <summary>
		/// Determines the host of the entry.
		/// </summary>
		public string Host
		{
			get { return _host; }
		}

		/// <summary>
		/// Determines if the content type is a form of script and synchronizing to the main
		/// thread. For the most part these are synchronous scripts.
		/// </summary>
		public bool IsScript
		{
			get { return _isScript; }
			set { _isScript = value; }
		}

		/// <summary>
		/// This is the HTTP response's start time.
		/// </summary>
		public DateTime StartTimeUtc
		{
			get { return _startTimeUtc; }
			set { _startTimeUtc = value; }
		}

		/// <summary>
		/// This is the HTTP response's total download time.
		/// </summary>
		public int TotalTimeMSec
		{
			get { return _totalTimeMSec; }
			set { _totalTimeMSec = value; }
		}

		/// <summary>
		/// This is the current serialization version.
		/// </summary>
		public override byte CurrentVersion { get { return CurrentVersionValue; } }
		#endregion

		#region Constructors...
		/// <summary>
		/// The default constructor.
		/// </summary>
		public MiniHarEntry()
		{
		}

		/// <summary>
		/// A constructor to create a mini-har from a full RAW entry.
		/// </summary>
		/// <param name="request">The original HTTP request.</param>
		public MiniHarEntry(HarRequest request)
		{
			// Just get the URL, headers, and the post data.
			HarHeaderContainer headers = request.Headers;
			if(null != headers)
				RequestHeaders = headers.HeaderInfo;
			Url = request.Url;
			HarPostData postData = request.PostData;
			if(null != postData)
			{
				HarPostDataParameterContainer parameterContainer = postData.Parameters;
				string urlEncoded = (null == parameterContainer ? null : parameterContainer.DataUrlEncoded);
				if(urlEncoded != null)
					PostData = Encoding.UTF8.GetBytes(urlEncoded);
			}
		}

		/// <summary>
		/// A constructor to be able to serialize the mini-har manually. This can be used to recreate a mini-har after deserializing
		/// from the binary optimized format.
		/// </summary>
		/// <param name="requestHeaders">The reuqest headers.</param>
		/// <param name="url">The URL.</param>
		/// <param name="flags">The miscellaneous boolean flags.</param>
		public MiniHarEntry(string requestHeaders, string url, MiniHarEntryFlags flags)
		{
			RequestHeaders = requestHeaders;
			Url = url;
			_flags = flags;
		}

		/// <summary>
		/// The copy constructor for deep copying members.
		/// </summary>
		/// <param name="copyFrom"></param>
		public MiniHarEntry(MiniHarEntry copyFrom)
			: base(copyFrom)
		{
			_flags = copyFrom._flags;
			_indexedHost = copyFrom._indexedHost;
			_indexedRequestHeaders = copyFrom._indexedRequestHeaders;
			// The post data array is shared with the source, not copied. The redirection is cloned
			// deeply. Host, timing and script state are not copied.
			_postData = copyFrom._postData;
			_requestHeaders = copyFrom._requestHeaders;
			_url = copyFrom._url;
			if(null != copyFrom._redirection)
				_redirection = new MiniHarEntry(copyFrom._redirection);
		}
		#endregion

		#region Public and Internal Static methods...
		/// <summary>
		/// A method that extracts the element keyed by RandomizeVersionKey, if it is present.
		/// </summary>
		/// <param name="version">The version to get the parameters for.</param>
		/// <param name="parameters">The original parameters that would normally be passed to this funciton for a known structure of this version.</param>
		/// <returns>a list of parameters that have just the version parameter inside.</returns>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// A simple utility method for determing if a content type is considered to be script.
		/// </summary>
		/// <param name="contentType">The content type.</param>
		/// <returns>True if the content type is one of several known script or script-like types.</returns>
		public static bool IsContentTypeScript(string contentType)
		{
			bool testScript = false;
			string major = null, minor = null;

			// LastIndexOf is used, so for a type with several slashes everything before the last
			// one counts as the major part. The checks need a non-empty major part and at least
			// one character after the slash.
			int slash = (null == contentType ? -1 : contentType.LastIndexOf('/'));
			if(0 < slash && slash < (contentType.Length - 1))
			{
				major = contentType.Substring(0, slash).ToLowerInvariant();
				minor = contentType.Substring(slash + 1).ToLowerInvariant();
				// Parameters after ';' are cut off. For example, "application/json; charset=utf-8"
				// gives minor "json".
				slash = minor.IndexOf(';');
				if(0 < slash)
					minor = minor.Substring(0, slash).Trim();

				if(major.Equals("text"))
				{
					// For text types, "x-component" is treated as script alongside anything
					// containing "script".
					if(0 <= minor.IndexOf("script", StringComparison.Ordinal) || minor.Equals("x-component"))
					{
						testScript = true;
					}
				}
				else if(major.Equals("application"))
				{
					// For application types, any minor containing "script" counts, but JSON only
					// counts when the minor starts with "json". So "application/json" matches
					// while "application/ld+json" does not.
					if(0 <= minor.IndexOf("script", StringComparison.Ordinal) || 0 == minor.IndexOf("json", StringComparison.Ordinal))
					{
						testScript = true;
					}
				}
			}
			return testScript;
		}


		/// <summary>
		/// A simple utility method to sanitize the headers and only allow header keys.
		/// </summary>
		/// <param name="headers">The headers to be sanitized.</param>
		/// <returns>The headers after sanitization.</returns>
		public static string ValidateRequestHeaders(string headers)
		{
			if(string.IsNullOrEmpty(headers))
				return null;

			List<string> keyValues = new List<string>();
			string[] lines = headers.Split('\n');

			int i, count = lines.Length;
			string line;
			string key;
			Match match;
			for(i = 0; i < count; ++i)
			{
				line = lines[i].Trim();
				// A line is kept only if it has a non-space key, a colon, and at least one
				// non-space value character. Blank lines and lines with an empty value are
				// dropped, and any '\r' is removed by Trim.
				match = RegexHeaderKey.Match(line);
				if(match.Success)
				{
					key = match.Groups[1].ToString();
					// The Connection header is always removed; this is compared without regard to
					// case.
					if(!string.Equals(key, "connection", StringComparison.OrdinalIgnoreCase))
						keyValues.Add(line);
				}
			}
			// Empty input, or input with no valid lines, gives null rather than an empty string.
			return 0 < keyValues.Count ? string.Join("\n", keyValues) : null;
		}
		#endregion
		#region ICloneable Members...
		/// <summary>
		/// Perform a simple deep copy of the Mini-Har entry.
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			return new MiniHarEntry(this);
		}
		#endregion

		#region BinaryWriter, BinaryReader methods...
		/// <summary>
		/// Serialize the block of binary data to a writer.
		/// </summary>
		/// <param name="writer">The writer needing the mini-har entry.</param>
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			// The flags are written as one byte, so flag values above 255 are lost; the Flags
			// comment ties any widening to a version bump.
			writer.Write((byte)_flags);
			writer.WriteVarString2(_url);
			writer.WriteVarString2(_requestHeaders);
			writer.WriteVarBinary4(_postData);
			// A redirection is written as a nested object, so the whole chain is serialized
			// recursively.
			writer.WriteObject(_redirection);
			byte version = Version;

			// Index fields exist only from version 2 on. Version 1 data ends right after the
			// redirection, so Read must apply the same version test in the same field order.
			if(1 < version)
			{
				writer.WriteNullable(_indexedHost);
				writer.WriteNullable(_indexedRequestHeaders);
			}
			writer.WriteEndOfRecord();
		}

		/// <summary>
		/// Deserialize the block of binary data from a reader.
		/// </summary>
		/// <param name="reader">The reader with the mini-har entry.</param>
		public override void Read(BinaryReader reader)
		{
			base.Read(reader);
			_flags = (MiniHarEntryFlags)reader.ReadByte();
			reader.ReadVarString2(ref _url);
			reader.ReadVarString2(ref _requestHeaders);
			reader.ReadVarBinary4(ref _postData, true);
			reader.ReadObject(ref _redirection);
			byte version = Version;
			// Version is filled in by base.Read, so the reader uses the stored version, not the
			// current one, to decide whether the index fields follow.
			if(1 < version)
			{
				reader.ReadNullable(out _indexedHost);
				reader.ReadNullable(out _indexedRequestHeaders);
			}
			reader.ReadEndOfRecord();
		}
		#endregion
		#region IJsonReaderWriter Members...
		/// <summary>
		/// An operation that serializes the important information of the mini-har into Json format, to the extreme use numbers instead of "nice" names.
		/// </summary>
		/// <param name="writer">Contains json output of the mini-entry.</param>
		public void Write(out JsonObject writer)
		{
			Dictionary<string, JsonObject> ret = new Dictionary<string, JsonObject>(5);
			writer = new JsonObject(ret);

			// Write out the elements of the mini-har...
			if(!string.IsNullOrEmpty(_requestHeaders))
				ret[JsonKeyRequestHeaders] = new JsonObject(_requestHeaders);
			if(_indexedHost.HasValue)
				ret[JsonKeyIndexedHost] = new JsonObject((long)_indexedHost.Value);
			if(_indexedRequestHeaders.HasValue)
				ret[JsonKeyIndexedRequestHeaders] = new JsonObject((long)_indexedRequestHeaders.Value);
			if(!string.IsNullOrEmpty(_url))
				ret[JsonKeyUrl] = new JsonObject(_url);
			// Keys for zero flags, empty strings and null values are left out; Read then leaves
			// those fields at their cleared defaults.
			if(0 != _flags)
				ret[JsonKeyFlags] = new JsonObject((long)(byte)_flags);
			if(null != _postData)
				ret[JsonKeyPostData] = new JsonObject(Convert.ToBase64String(_postData));
			if(null != _redirection)
				ret[JsonKeyRedirection] = JsonObject.ConvertObjectToJsonObject(_redirection);
		}

		/// <summary>
		/// An operation that de-serializes the important information of the mini-har from Json format. The number-keys are very terse.
		/// </summary>
		/// <param name="reader">The json output of the mini-har entry.</param>
		public void Read(JsonObject reader)
		{
			// Clear runs first so fields missing from the JSON do not keep values from earlier
			// use. Timing, host and script state are not reset.
			Clear();
			JsonObject sub;
			var entries = reader.DictionaryObject;
			if(null != entries)
			{
				// Read in the members
				if(entries.TryGetValue(JsonKeyRequestHeaders, out sub))
					RequestHeaders = sub.StringObject;
				if(entries.TryGetValue(JsonKeyIndexedHost, out sub))
					_indexedHost = (short?)sub.IntegerObject;
				if(entries.TryGetValue(JsonKeyIndexedRequestHeaders, out sub))
					_indexedRequestHeaders = (short?)sub.IntegerObject;
				if(entries.TryGetValue(JsonKeyUrl, out sub))
					Url = sub.StringObject;
				if(entries.TryGetValue(JsonKeyFlags, out sub))
					_flags = (MiniHarEntryFlags)sub.IntegerObject;
				if(entries.TryGetValue(JsonKeyPostData, out sub) && sub.IsString)
					PostData = Convert.FromBase64String(sub.StringObject);
				if(entries.TryGetValue(JsonKeyRedirection, out sub))
					JsonObject.ConvertJsonObjectToObject(sub, ref _redirection);
			}
		}

		#endregion
		#region IJsonReaderWriterByteDictionary Members...
		/// <summary>
		/// An operation that serializes the important information of the mini-har into Json format, using number keys instead of strings.
		/// </summary>
		/// <param name="writer">Contains json output of the mini-entry.</param>
		public void Write(IDictionary<byte, JsonObject> writer)
		{
			new JsonSerializationByteBuilder(writer).
				AddEntry(ByteKeyRequestHeaders, _requestHeaders).
				AddEntry(ByteKeyIndexedHost, _indexedHost).
				AddEntry(ByteKeyIndexedRequestHeaders, _indexedRequestHeaders).
				AddEntry(ByteKeyUrl, _url).
				AddEntry(ByteKeyFlags, (long)_flags).
				AddEntry(ByteKeyPostData, _postData).
				AddEntry(ByteKeyRedirection, (IJsonWriterByteDictionary)_redirection);
		}

		/// <summary>
		/// An operation that de-serializes the important information of the mini-har from Json format. Using the key number instead of strings.
		/// </summary>
		/// <param name="reader">The json output of the mini-har entry.</param>
		public void Read(IDictionary<byte, JsonObject> reader)
		{
			// Read in the members
			JsonByteDeserializer deserializer = new JsonByteDeserializer(reader);
			_requestHeaders = deserializer.GetString(ByteKeyRequestHeaders);
			_indexedHost = deserializer.GetShortNullable(ByteKeyIndexedHost);
			_indexedRequestHeaders = deserializer.GetShortNullable(ByteKeyIndexedRequestHeaders);
			_url = deserializer.GetString(ByteKeyUrl);
			// The flags go through a byte here, so values outside 0-255 would be cut off.
			_flags = (MiniHarEntryFlags)deserializer.GetByte(ByteKeyFlags);
			_postData = deserializer.GetBinary(ByteKeyPostData);
			_redirection = deserializer.GetObject<MiniHarEntry>(ByteKeyRedirection);
		}
		#endregion

		#region IEquatable<MiniHarEntry> Members..
		/// <summary>
		/// Test this object for equality to the supplied object.
		/// </summary>
		/// <param name="other">The same type of object for comparison.</param>
		/// <returns>True if equal, false if not.</returns>
		public bool Equals(MiniHarEntry other)
		{
			// Post data is compared through Base64 text, which is equal exactly when the bytes are
			// equal. A null argument is not checked before its fields are read.
			return string.Equals(_requestHeaders, other._requestHeaders) &&
				string.Equals(_url, other._url) &&
				((null == _postData && null == other._postData) || (null != _postData && null != other._postData && string.Equals(Convert.ToBase64String(_postData), Convert.ToBase64String(other._postData)))) &&
				_flags.Equals(other._flags) &&
				((!_indexedHost.HasValue && !other._indexedHost.HasValue) || (_indexedHost.HasValue && other._indexedHost.HasValue && _indexedHost.Value.Equals(other._indexedHost.Value))) &&
				((!_indexedRequestHeaders.HasValue && !other._indexedRequestHeaders.HasValue) || (_indexedRequestHeaders.HasValue && other._indexedRequestHeaders.HasValue && _indexedRequestHeaders.Value.Equals(other._indexedRequestHeaders.Value))) &&
				ObjectUtility.Equals(_redirection, other._redirection);
		}
		#endregion

		#region IMonitorFormat Members...
		/// <summary>
		/// Get the monitor column header as a string in the specified format.
		/// </summary>
		/// <param name="format">The specific format to display for the monitor column header.</param>
		/// <returns>A string containing the monitor column header for mini-har elements.</returns>
		public override string GetMonitorHeader(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			writer.
				Table().
				Tr().
					Th("URL", "left").
					Th("Flags", "left").
					Th("Headers", "left").
					Th("Post-Data", "left").
					Th("Redirection", "left").
				TrEnd();
			return writer.ToString();
		}

		/// <summary>
		/// Get the monitor content as a string in the specified format.
		/// </summary>
		/// <param name="format">The specific format to display for the monitor content.</param>
		/// <returns>A string containing the monitor content for mini-har elements.</returns>
		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			// An optimized entry shows its host index in front of the shortened path, e.g. "3 +
			// /123". If both parts are missing, the empty string still counts as non-null, so
			// "&nbsp;" is not used here.
			string url = (_indexedHost.HasValue ? string.Format(CultureInfo.InvariantCulture, "{0} + /", _indexedHost.Value) : string.Empty) + _url;
			writer.
				Tr().
					Td(HtmlUtility.Nobr(url != null ? HttpUtility.HtmlEncode(url) : "&nbsp;")).
					Td(_flags).
					Td(_indexedRequestHeaders.HasValue ? _indexedRequestHeaders.Value.ToString(CultureInfo.InvariantCulture) : (!string.IsNullOrEmpty(_requestHeaders) ? HttpUtility.HtmlEncode(_requestHeaders).Replace("\n", "<br/>") : "&nbsp;")).
					Td(_postData != null ? HttpUtility.HtmlEncode(Encoding.UTF8.GetString(_postData)).Replace("\n", "<br/>") : "&nbsp;").
					Td(_redirection != null ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _redirection) : "&nbsp;").
				TrEnd();
			return writer.ToString();
		}
		#endregion

		#region IRandomize Members...
		/// <summary>
		/// A method to randomize the different kinds of options that can be inserted to the mini-har.
		/// </summary>
		/// <param name="parameters">The randomization parameters: Version, URL, IsHttps, etc...</param>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Clear();

			// The flag values used for random data are drawn from a weighted list, so 0 is picked
			// most often.
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			_flags = (MiniHarEntryFlags)RandomizeUtility.RandomByte(parameters, RandomizeFlags);
			StringBuilder headersBuilder = new StringBuilder();
			string headers = RandomizeUtility.RandomString(parameters, RandomizeRequestHeaderAccept);
			if(!string.IsNullOrEmpty(headers))
				headersBuilder.AppendFormat(CultureInfo.InvariantCulture, "Accept: {0}\n", headers);
			headers = RandomizeUtility.RandomString(parameters, RandomizeRequestHeaderAcceptEncoding);
			if(!string.IsNullOrEmpty(headers))
				headersBuilder.AppendFormat(CultureInfo.InvariantCulture, "Accept-Encoding: {0}\n", headers);
			headers = RandomizeUtility.RandomString(parameters, RandomizeRequestHeaderAcceptLanguage);
			if(!string.IsNullOrEmpty(headers))
				headersBuilder.AppendFormat(CultureInfo.InvariantCulture, "Accept-Language: {0}\n", headers);
			headers = RandomizeUtility.RandomString(parameters, RandomizeRequestHeaderCookie);
			if(!string.IsNullOrEmpty(headers))
				headersBuilder.AppendFormat(CultureInfo.InvariantCulture, "Cookie: {0}\n", headers);
			// The User-Agent line is always added, so the random headers are never empty.
			headersBuilder.AppendFormat(CultureInfo.InvariantCulture, "User-Agent: Mozilla {0}.0\n", RandomizeUtility.RandomByte(parameters, RandomizeRequestHeaderUserAgent));

			RequestHeaders = headersBuilder.ToString().Trim();
			// The URL scheme follows the random IsHttps flag, which keeps the data consistent with
			// what Optimize would derive.
			Url = string.Format(CultureInfo.InvariantCulture, "http{0}://www.{1}.com/{2}", IsHttps ? "s" : string.Empty, RandomizeUtility.RandomString(parameters, RandomizeUrlHost), RandomizeUtility.RandomInt(parameters, RandomizeUrlPath));

			if(RandomizeUtility.RandomBoolean(parameters, RandomizeIsRedirecting))
				_redirection = RandomizeUtility.RandomizeObject<MiniHarEntry>(parameters);

			if(RandomizeUtility.RandomBoolean(parameters, RandomizeHasPostData))
				_postData = Encoding.UTF8.GetBytes(RandomizeUtility.RandomString(parameters, RandomizePostData));
		}
		#endregion

		#region Internal methods...
		/// <summary>
		/// A method to get the last redirection entry.
		/// </summary>
		/// <returns>The redirection entry or this entry if there is no redirect.</returns>
		public MiniHarEntry GetFinalEntry()
		{
			// This walks recursively to the last redirect, and returns this entry when there is
			// none.
			MiniHarEntry ret = this;
			if(null != _redirection)
				ret = _redirection.GetFinalEntry();
			return ret;
		}

		/// <summary>
		/// An operation to clear all the data to reset back to empty.
		/// </summary>
		public void Clear()
		{
			// Timing, host and script fields are left as they are.
			_flags = MiniHarEntryFlags.None;
			_postData = null;
			_redirection = null;
			_requestHeaders = null;
			_url = null;
			_indexedHost = null;
			_indexedRequestHeaders = null;
		}

		/// <summary>
		/// Assigns the data in the <paramref name="entry"/> to the mini-har equivalent.
		/// </summary>
		/// <param name="entry">The data to parse and assign.</param>
		/// <param name="dictionaryUrls">Urls already seen so far to determine still redirecting data or the duplicate detection.</param>
		/// <param name="dictionaryUrlsRedirecting">Urls that are still redirecting.</param>
		/// <param name="isRedirect">True if this is a redirect entry.</param>
		/// <param name="isCached">Determines if this seems to be a cached entry.</param>
		/// <returns>False if the entry can't be parsed.</returns>
		public bool Assign(HarEntry entry, IDictionary<string, MiniHarEntry> dictionaryUrls, IDictionary<string, MiniHarEntry> dictionaryUrlsRedirecting, out bool isRedirect, out bool isCached)
		{
			HarRequest request = entry.Request;
			HarResponse response = entry.Response;

			isRedirect = false;
			isCached = false;
			_isScript = false;
			if(null == request || null == response)
				return false;

			Url = request.Url;
			Uri testUrl;
			// Only absolute URLs whose scheme starts with "http" are accepted; this covers https
			// as well. On failure, Url has already been overwritten, but the timing and header
			// fields are not.
			if(!Uri.TryCreate(_url, UriKind.Absolute, out testUrl) || 0 != testUrl.Scheme.IndexOf("http", StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			_startTimeUtc = entry.StartedDateTime;
			_totalTimeMSec = entry.TotalTimeMSec;
			
			HarHeaderContainer headers = request.Headers;
			if(null != headers)
			{
				RequestHeaders = headers.HeaderInfo;
			}
			// The content type is read from the response headers.
			HarHeaderContainer responseHeaders = response.Headers;
			if(null != responseHeaders)
				_isScript = IsContentTypeScript(HttpHeaderUtility.GetHeader("content-type", responseHeaders.HeaderInfo));

			HarPostData postData = request.PostData;
			if(null != postData)
			{
				HarPostDataParameterContainer parameterContainer = postData.Parameters;
				string urlEncoded = (null == parameterContainer ? null : parameterContainer.DataUrlEncoded);
				if(urlEncoded != null)
					PostData = Encoding.UTF8.GetBytes(urlEncoded);
			}
			MiniHarEntry previousEntry;

			// Determine if there was a redirect and if so make this request url part redirect...
			isRedirect = dictionaryUrlsRedirecting.TryGetValue(_url, out previousEntry);
			if(isRedirect)
			{
				// Since this entry is part of a redirect, link it to the entry that redirected here.
				previousEntry._redirection = this;
				dictionaryUrlsRedirecting.Remove(_url);
			}

			// See if we have a duplicate and check the cache status here.
			bool isAlreadyHere = dictionaryUrls.ContainsKey(_url);
			dictionaryUrls[_url] = this;
			if(isAlreadyHere)
			{
				// Some times a URL appears multiple times with several sequential zero redirects. Dependent on caching headers.
				if((0 < response.ContentBytes || 0 < response.ContentBytesDecompressed) && 0 == entry.SendTimeMSec && 0 == entry.WaitTimeMSec)
				{
					isCached = true;
				}
				else if(0 == response.ContentBytes && 0 < response.ContentBytesDecompressed)
				{
					isCached = true;
				}
			}

			// Determine if the current entry is going to redirect...
			string redirectUrl = response.RedirectUrl;
			// This is recorded after this entry's own lookup, so a response that redirects to its
			// own URL is matched by the next entry, not by this one.
			if(!string.IsNullOrEmpty(redirectUrl))
				dictionaryUrlsRedirecting[redirectUrl] = this;
			return true;
		}

		/// <summary>
		/// Optimize the entry using dictionaries for reduced size serialization. By converting the strings into indexes that are 2 bytes long.
		/// </summary>
		/// <param name="dictionaryHosts">A dictionary mapping Host URL strings to indexes.</param>
		/// <param name="dictionaryIndexedHosts">A dictionary mapping Index to Host URL strings.</param>
		/// <param name="dictionaryRequestHeaders">A dictionary mapping Headers strings to indexes.</param>
		/// <param name="dictionaryIndexedRequestHeaders">A dictionary mapping Index to header strings.</param>
		internal void Optimize(IDictionary<string, short> dictionaryHosts, IDictionary<short, string> dictionaryIndexedHosts, IDictionary<string, short> dictionaryRequestHeaders, IDictionary<short, string> dictionaryIndexedRequestHeaders)
		{
			// This entry has already been optimized.
			if(_indexedHost.HasValue || _indexedRequestHeaders.HasValue)
				return;

			short indexLookup;
			// IsHttps is reset here and set again from the scheme, because Normalize relies on
			// this flag alone to rebuild the "http" or "https" prefix.
			IsHttps = false;
			if(null != _url && _url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
			{
				int iStart = 7;
				if(_url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
				{
					IsHttps = true;
					++iStart;
				}
				int iEnd = _url.IndexOf('/', iStart);
				if(-1 == iEnd)
					iEnd = _url.Length;
				if(iEnd > iStart)
				{
					_host = _url.Substring(iStart, iEnd - iStart).ToLowerInvariant();
					// The stored URL keeps only the path after the host's slash, without that
					// slash; Normalize puts back "http(s)://host/" in front. A URL with nothing
					// after the host ends up null, and Normalize then rebuilds it with a trailing
					// slash.
					if((iEnd + 1) < _url.Length)
						_url = _url.Substring(iEnd + 1);
					else
						_url = null;
					if(!dictionaryHosts.TryGetValue(_host, out indexLookup))
					{
						// New indexes follow the dictionary count, so they stay dense from 0
						// upward as long as the two dictionaries are only filled here. The short
						// cast wraps once a table passes 32767 entries.
						indexLookup = (short)dictionaryHosts.Count;
						dictionaryHosts.Add(_host, indexLookup);
						dictionaryIndexedHosts[indexLookup] = _host;
					}
					_indexedHost = indexLookup;
				}
			}

			if(!string.IsNullOrEmpty(_requestHeaders))
			{
				// Look up the most repetitive item in an INT indexed dictionary.
				if(!dictionaryRequestHeaders.TryGetValue(_requestHeaders, out indexLookup))
				{
					// The same counting scheme as for hosts: identical header blocks across
					// entries share one index. For example, the first distinct block gets 0 and
					// the second gets 1.
					indexLookup = (short)dictionaryRequestHeaders.Count;
					dictionaryRequestHeaders.Add(_requestHeaders, indexLookup);
					dictionaryIndexedRequestHeaders[indexLookup] = _requestHeaders;
				}
				_indexedRequestHeaders = indexLookup;
				// The text is dropped once indexed, so the serialized entry carries only the
				// 2-byte index until Normalize restores it.
				_requestHeaders = null;
			}

			// Recurse if there is a valid entry.
			_redirection?.Optimize(dictionaryHosts, dictionaryIndexedHosts, dictionaryRequestHeaders, dictionaryIndexedRequestHeaders);
		}

		/// <summary>
		/// Normalize the entry using dictionaries to expand 2 byte indexes back to strings.
		/// </summary>
		/// <param name="dictionaryIndexedHosts">A dictionary mapping Index to Host URL strings.</param>
		/// <param name="dictionaryIndexedRequestHeaders">A dictionary mapping Index to header strings.</param>
		internal void Normalize(IDictionary<short, string> dictionaryIndexedHosts, IDictionary<short, string> dictionaryIndexedRequestHeaders)
		{
			string lookupValue;
			if(_indexedHost.HasValue)
			{
				// If the index is missing from the table, both the index and the shortened path
				// stay as they are, and the entry remains in its optimized form.
				if(dictionaryIndexedHosts.TryGetValue(_indexedHost.Value, out lookupValue))
				{
					_url = string.Format(CultureInfo.InvariantCulture, "http{0}://{1}/{2}", (IsHttps ? "s" : string.Empty), lookupValue, _url);
					_indexedHost = null;
				}
			}

			if(_indexedRequestHeaders.HasValue)
			{
				if(dictionaryIndexedRequestHeaders.TryGetValue(_indexedRequestHeaders.Value, out lookupValue))
				{
					_requestHeaders = lookupValue;
					_indexedRequestHeaders = null;
				}
			}

			// Recurse if there is a valid entry.
			_redirection?.Normalize(dictionaryIndexedHosts, dictionaryIndexedRequestHeaders);
		}
		#endregion
	}
}
