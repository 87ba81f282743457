/*
 * Protected constructors make this a base class holding the HTTP version, a cookie container, a
 * header container, and header and body sizes. Headers go to JSON in one of three forms: a
 * 'headers' array, one newline-joined 'hi' string, or an 'hpid' index into a shared pool of header
 * strings. UpdateToHeaderPool and UpdateFromHeaderPool switch between the pooled form and the
 * others. Read accepts the short keys 'hv', 'hs' and 'bs' as well as the long ones Write emits.
 * AssignCookiesFromHeaders, open to derived classes, fills Cookies from Cookie or Set-Cookie
 * headers when none are held.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.Har
{
	public class HarCookieHeadersData : IEquatable<HarCookieHeadersData>, IJsonReaderWriter, IRandomize
	{
		#region Randomize parameters and methods

		private static readonly RandomizeParameter RandomizeBodySize =
			new RandomizeParameter(HarCookieHeadersData.RandomizeBodySizeKey, 100, 9999);

		public const string RandomizeBodySizeKey = "HarCookieHeadersData.BodySize";
		public const string RandomizeHeaderSizeKey = "HarCookieHeadersData.HeaderSize";

		private static readonly RandomizeParameter RandomizeHeaderSize =
			new RandomizeParameter(HarCookieHeadersData.RandomizeHeaderSizeKey, 100, 999);

		public const string RandomizeHttpVersionKey = "HarCookieHeadersData.HttpVersion";

		private static readonly RandomizeParameter RandomizeHttpVersion =
			new RandomizeParameter(HarCookieHeadersData.RandomizeHttpVersionKey, "HTTP/1.1", "HTTP/1.0");

		#endregion Randomize parameters and methods

		#region Json format tags

		internal const string JsonKeyHttpVersion = "httpVersion";
		internal const string JsonKeyHttpVersionAbbreviated = "hv";

		internal const string JsonKeyHeaderSize = "headersSize";
		internal const string JsonKeyHeaderSizeAbbreviated = "hs";

		internal const string JsonKeyBodySize = "bodySize";
		internal const string JsonKeyBodySizeAbbreviated = "bs";

		#endregion Json format tags

		#region Regular expressions

		/// <summary>
		/// Matches a chunk that starts, after optional spaces, with a run of non-space characters
		/// followed by '='. Such a chunk begins a new cookie when a Set-Cookie value is split on
		/// commas.
		/// </summary>
		private static readonly Regex RegexResponseCookieStart =
			new Regex(@"^\s*\S+?=", RegexOptions.Compiled);

		#endregion Regular expressions

		#region Properties

		private string _httpVersion;
		private int _headerSize;
		private int _bodySize;
		/// <summary>
		/// When set, the headers live in an external pool at this index and _headers has been
		/// cleared.
		/// </summary>
		private int? _indexHeaderPool;

		public int BodySize
		{
			get => _bodySize;
			set => _bodySize = value;
		}

		private HarCookieContainer _cookies = new HarCookieContainer();

		public HarCookieContainer Cookies => _cookies;

		public int? IndexHeaderPool => _indexHeaderPool;

		public int CountHeaders => _headers?.Count ?? 0;

		/// <summary>
		/// When true and no pool index is set, Write stores the headers as the single HeaderInfo
		/// string under 'hi' instead of as an array.
		/// </summary>
		private bool _useHeaderInfo;

		public bool UseHeaderInfo
		{
			get => _useHeaderInfo;
			set => _useHeaderInfo = value;
		}

		private HarHeaderContainer _headers = new HarHeaderContainer();

		public HarHeaderContainer Headers => _headers;

		public int HeaderSize
		{
			get => _headerSize;
			set => _headerSize = value;
		}

		public string HttpVersion
		{
			get => _httpVersion;
			// A version that starts with a digit gets the protocol prefix, so '1.1' is stored as
			// 'HTTP/1.1'. Null, empty and other text are stored as given.
			set
			{
				_httpVersion = value;
				if (!string.IsNullOrEmpty(_httpVersion) && char.IsDigit(_httpVersion[0]))
					_httpVersion = string.Format(CultureInfo.InvariantCulture, "HTTP/{0}", _httpVersion);
			}
		}

		#endregion Properties

		protected HarCookieHeadersData()
		{
		}

		/// <summary>
		/// Deep-copies the header container through its copy constructor.
		/// </summary>
		protected HarCookieHeadersData(HarCookieHeadersData copyFrom)
		{
			_headers = new HarHeaderContainer(copyFrom._headers);
		}

		/// <summary>
		/// A null cookie or header container keeps the empty one made by the field initializer.
		/// Non-null containers are stored as given, not copied.
		/// </summary>
		protected HarCookieHeadersData(string httpVersion, HarCookieContainer cookies,
			HarHeaderContainer headers, int headerSize, int bodySize)
		{
			HttpVersion = httpVersion;
			if (null != cookies) _cookies = cookies;
			if (null != headers) _headers = headers;
			_headerSize = headerSize;
			_bodySize = bodySize;
		}

		#region IJsonReaderWriter interface related methods

		/// <summary>
		/// Writes only fields that are set. A pool index takes precedence over headers, and among
		/// headers the 'hi' string is chosen over the array when UseHeaderInfo is on. Sizes are
		/// written only when positive, so zero and negative counts are left out.
		/// </summary>
		public virtual void Write(out JsonObject writer)
		{
			const string jsonKeyCookies = "cookies";
			const string jsonKeyHeaders = "headers";
			const string jsonKeyHi = "hi";
			const string jsonKeyHpid = "hpid";
			JsonObject jsonObjectValue;
			IDictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>(5);

			writer = new JsonObject(dictionary);
			if (!string.IsNullOrEmpty(_httpVersion))
				dictionary[HarCookieHeadersData.JsonKeyHttpVersion] = new JsonObject(_httpVersion);

			if (null != _cookies && 0 < _cookies.Count)
			{
				_cookies.Write(out jsonObjectValue);
				dictionary[jsonKeyCookies] = jsonObjectValue;
			}

			if (_indexHeaderPool.HasValue)
			{
				dictionary[jsonKeyHpid] = new JsonObject((long) _indexHeaderPool.Value);
			}
			else if (0 < CountHeaders)
			{
				if (_useHeaderInfo)
				{
					dictionary[jsonKeyHi] = new JsonObject(Headers.HeaderInfo);
				}
				else
				{
					_headers.Write(out jsonObjectValue);
					dictionary[jsonKeyHeaders] = jsonObjectValue;
				}
			}

			if (0 < _headerSize)
				dictionary[HarCookieHeadersData.JsonKeyHeaderSize] = new JsonObject((long) _headerSize);
			if (0 < _bodySize) dictionary[HarCookieHeadersData.JsonKeyBodySize] = new JsonObject((long) _bodySize);
		}

		/// <summary>
		/// Starts with Clear, so any field missing from the JSON ends at its cleared value. Short
		/// keys are tried before long ones. For headers, 'headers' wins over 'hi', which wins over
		/// 'hpid'. 'hi' text is split on '\n' and each line trimmed, so '\r\n' endings also work,
		/// and AddHeader drops lines without a usable colon.
		/// </summary>
		public virtual void Read(JsonObject reader)
		{
			Clear();
			JsonObject jsonObjectValue;

			IDictionary<string, JsonObject> dictionary = reader.DictionaryObject;
			if (null != dictionary)
			{
				if (dictionary.TryGetValue(HarCookieHeadersData.JsonKeyHttpVersionAbbreviated,
					    out jsonObjectValue) ||
				    dictionary.TryGetValue(HarCookieHeadersData.JsonKeyHttpVersion, out jsonObjectValue))
				{
					HttpVersion = jsonObjectValue.StringObject;
				}

				if (dictionary.TryGetValue("cookies", out jsonObjectValue)) _cookies.Read(jsonObjectValue);

				if (dictionary.TryGetValue("headers", out jsonObjectValue))
				{
					_headers.Read(jsonObjectValue);
				}
				else if (dictionary.TryGetValue("hi", out jsonObjectValue) &&
				         !string.IsNullOrEmpty(jsonObjectValue.StringObject))
				{
					string headers = jsonObjectValue.StringObject;
					string[] lines = headers.Split('\n');
					for (int i = 0, length = lines.Length; i < length; i++)
					{
						AddHeader(lines[i].Trim());
					}
				}
				else if (dictionary.TryGetValue("hpid", out jsonObjectValue))
				{
					_indexHeaderPool = (int) jsonObjectValue.IntegerObject;
				}

				// Non-positive sizes are ignored and stay 0 from Clear.
				if ((dictionary.TryGetValue(HarCookieHeadersData.JsonKeyHeaderSizeAbbreviated,
					     out jsonObjectValue) ||
				     dictionary.TryGetValue(HarCookieHeadersData.JsonKeyHeaderSize, out jsonObjectValue)) &&
				    0 < jsonObjectValue.IntegerObject)
				{
					_headerSize = (int) jsonObjectValue.IntegerObject;
				}

				if ((dictionary.TryGetValue(HarCookieHeadersData.JsonKeyBodySizeAbbreviated,
					     out jsonObjectValue) ||
				     dictionary.TryGetValue(HarCookieHeadersData.JsonKeyBodySize, out jsonObjectValue)) &&
				    0 < jsonObjectValue.IntegerObject)
				{
					_bodySize = (int) jsonObjectValue.IntegerObject;
				}
			}
		}

		#endregion IJsonReaderWriter interface related methods

		#region IEquatable interface related methods

		/// <summary>
		/// Pool indexes count only when both sides have one: if only one side does, this term is
		/// true and the other fields decide. The containers are compared through
		/// ObjectUtility.Equals.
		/// </summary>
		public bool Equals(HarCookieHeadersData other)
		{
			bool match = string.Equals(_httpVersion, other._httpVersion) && ObjectUtility.Equals(_cookies,
				other._cookies) && ObjectUtility.Equals(_headers, other._headers) &&
			             _headerSize.Equals(other._headerSize) && _bodySize.Equals(other._bodySize) &&
			             (!(_indexHeaderPool.HasValue && other._indexHeaderPool.HasValue) ||
			              (_indexHeaderPool.HasValue && other._indexHeaderPool.HasValue &&
			               _indexHeaderPool.Value.Equals(other._indexHeaderPool.Value)));
			return match;
		}

		#endregion IEquatable interface related methods

		#region IRandomize interface related methods

		/// <summary>
		/// Clears first, then draws the version, cookies, headers and sizes from the parameters.
		/// The pool index stays null.
		/// </summary>
		public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Clear();
			HttpVersion = RandomizeUtility.RandomString(parameters, RandomizeHttpVersion);
			_cookies.Randomize(parameters);
			_headers.Randomize(parameters);
			_headerSize = RandomizeUtility.RandomInt(parameters, RandomizeHeaderSize);
			_bodySize = RandomizeUtility.RandomInt(parameters, RandomizeBodySize);
		}

		/// <summary>
		/// Resets every data field; UseHeaderInfo only steers Write and is kept.
		/// </summary>
		public virtual void Clear()
		{
			_bodySize = 0;
			_cookies.Clear();
			_headers.Clear();
			_headerSize = 0;
			_httpVersion = null;
			_indexHeaderPool = null;
		}

		#endregion IRandomize interface related methods

		/// <summary>
		/// Splits a header block on '\n' and passes each trimmed line to AddHeader, adding to any
		/// headers already present. Null or empty input adds nothing.
		/// </summary>
		public void AddHeaders(string headers)
		{
			if (string.IsNullOrEmpty(headers)) return;

			string[] heads = headers.Split('\n');
			string line;
			int length = heads.Length;
			for (int i = 0; i < length; i++)
			{
				line = heads[i].Trim();
				AddHeader(line);
			}
		}

		/// <summary>
		/// Splits a line at the first colon after position 0, so pseudo-headers keep their leading
		/// colon: ':method: GET' gives name ':method' and value 'GET'. Lines shorter than 2
		/// characters, or with no such colon, return false and add nothing. 'Accept:' adds 'Accept'
		/// with an empty value.
		/// </summary>
		public bool AddHeader(string line)
		{
			bool isSuccess = false;
			int indexOfColon = 1 < line.Length ? line.IndexOf(':', 1) : -1;
			if (0 < indexOfColon)
			{
				string name = line.Substring(0, indexOfColon).Trim();
				string value = line.Substring(indexOfColon + 1).Trim();
				_headers.Add(name, value);
				isSuccess = true;
			}

			return isSuccess;
		}

		/// <summary>
		/// Moves the headers into a shared pool so identical header blocks are stored once. The
		/// HeaderInfo text is looked up in dictionaryHeaderToIndex and appended to listHeaderPool
		/// on first sight; its index is then kept and _headers cleared. Example: with an empty
		/// pool, the first object gets index 0, and a later object with identical text also gets 0.
		/// The caller keeps the dictionary and list in step. Objects already pooled, and empty
		/// headers, are left as they are.
		/// </summary>
		public void UpdateToHeaderPool(IDictionary<string, int> dictionaryHeaderToIndex,
			IList<string> listHeaderPool)
		{
			if (_indexHeaderPool.HasValue) return;
			string headerInfo = Headers.HeaderInfo;
			if (string.IsNullOrEmpty(headerInfo)) return;

			if (!dictionaryHeaderToIndex.TryGetValue(headerInfo, out int index))
			{
				index = listHeaderPool.Count;
				listHeaderPool.Add(headerInfo);
				dictionaryHeaderToIndex[headerInfo] = index;
			}

			_indexHeaderPool = index;
			_headers.Clear();
		}

		/// <summary>
		/// Reverses UpdateToHeaderPool by parsing the pooled text back with AddHeaders. The index
		/// is dropped even when the list is null or the index is out of range; in that case no
		/// headers come back.
		/// </summary>
		public void UpdateFromHeaderPool(IList<string> listHeaderPool)
		{
			if (!_indexHeaderPool.HasValue) return;

			int count = null != listHeaderPool ? listHeaderPool.Count : 0;
			int index = _indexHeaderPool.Value;
			if (0 <= index && index < count) AddHeaders(listHeaderPool[index]);
			_indexHeaderPool = null;
		}

		/// <summary>
		/// Fills Cookies from the headers only when no cookies are held, so calling it again adds
		/// nothing. Request data parses every 'Cookie' header with TryParseRequest. Response data
		/// splits every 'Set-Cookie' header into separate cookies and parses each with
		/// TryParseResponse. Header names match ignoring case.
		/// </summary>
		protected void AssignCookiesFromHeaders(bool isRequest)
		{
			if (0 < _cookies.Count) return;

			int length = _headers.Count;
			if (length == 0) return;

			HarHeader header;
			HarCookie cookie;
			List<HarCookie> listCookies;
			string nameTarget = isRequest ? "cookie" : "set-cookie";
			string cookieData;
			for (int i = 0; i < length; i++)
			{
				header = _headers[i];
				if (string.Equals(header.Name, nameTarget, StringComparison.OrdinalIgnoreCase))
				{
					cookieData = header.Value;
					if (isRequest)
					{
						if (HarCookie.TryParseRequest(cookieData, out listCookies))
							_cookies.Add(listCookies);
					}
					else
					{
						// First, fix up anything like this.
						// ...hash=8a17d0aa46465e7d7c698999c3627ee9,expires=Wed, 24-Jan-2018 13:39:42 GMT; path=/; httponly...
						string[] splitChunks = cookieData.Split(',');
						string chunk;
						int length2 = splitChunks.Length;
						Match match;
						List<StringBuilder> listBuilders = new List<StringBuilder>();
						int countBuilders = 0;
						int iChunk;
						// Commas separate cookies but also appear inside expiry dates. A chunk
						// that does not begin like 'name=' is joined back onto the previous one
						// with its comma, and chunks before the first match are dropped. Example:
						// 'a=1; expires=Wed, DD-Mon-YYYY hh:mm:ss GMT, b=2' splits into 'a=1;
						// expires=Wed', ' DD-Mon-YYYY hh:mm:ss GMT' and ' b=2'. The middle chunk
						// has a space before any '=', so it rejoins the first, and two cookies, a
						// and b, result.
						for (iChunk = 0; iChunk < length2; iChunk++)
						{
							chunk = splitChunks[iChunk];
							match = HarCookieHeadersData.RegexResponseCookieStart.Match(chunk);
							if (match.Success)
							{
								listBuilders.Add(new StringBuilder(chunk.Trim()));
								countBuilders++;
							}
							else if (0 < countBuilders)
							{
								listBuilders[countBuilders - 1]
									.AppendFormat(CultureInfo.InvariantCulture, ",{0}", chunk);
							}
						}

						// Second, process the data.
						for (iChunk = 0; iChunk < countBuilders; iChunk++)
						{
							cookieData = listBuilders[iChunk].ToString();
							// Chunks that TryParseResponse rejects are skipped. For example,
							// 'a;b=c' passes the start pattern but fails there, because its first
							// ';' comes before the '='.
							if (HarCookie.TryParseResponse(cookieData, out cookie))
							{
								_cookies.Add(cookie);
							}
						}
					}
				}
			}
		}
	}
}
