/*
 * Models one HAR cookie: a name/value pair from the base class plus path, domain, expiry and the
 * HttpOnly and Secure flags. TryParseRequest turns a Cookie header value into several cookies.
 * TryParseResponse turns one Set-Cookie string into a single cookie and reads its attributes. The
 * same fields go out through ToString and Write and come back through Read, and in all three an
 * Expires equal to DateTime.MinValue means no expiry. Randomize and Clear call the base class
 * first and then rewrite every cookie field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Common.Core.Har
{
	public class HarCookie : HarNameValueData, IEquatable<HarCookie>
	{
		#region Randomize parameters and methods
		public const string RandomizeVersionKey = "HarCookie.Version";

		/// <summary>
		/// These static parameter objects go with the caller's dictionary into the RandomizeUtility
		/// calls in Randomize, and each is built with its public key constant.
		/// </summary>
		private static readonly RandomizeParameter RandomizeDomain =
			new EnglishStringRandomizeParameter(HarCookie.RandomizeDomainKey,
				RandomizeStringCase.AnyWithSpaces, 8, 24);

		public const string RandomizeDomainKey = "HarCookie.Domain";
		private static readonly RandomizeParameter RandomizeExpires =
			new RandomizeParameter(HarCookie.RandomizeExpiresKey, 1, 100);
		public const string RandomizeExpiresKey = "HarCookie.Expires";

		private static readonly RandomizeParameter RandomizeHttpOnly =
			new BooleanRandomizeParameter(HarCookie.RandomizeHttpOnlyKey);

		public const string RandomizeHttpOnlyKey = "HarCookie.HttpOnly";

		private static readonly RandomizeParameter RandomizePath =
			new EnglishStringRandomizeParameter(HarCookie.RandomizePathKey,
				RandomizeStringCase.AnyWithSpaces, 8, 24);

		public const string RandomizePathKey = "HarCookie.Path";

		private static readonly RandomizeParameter RandomizeSecure =
			new BooleanRandomizeParameter(HarCookie.RandomizeSecureKey);

		public const string RandomizeSecureKey = "HarCookie.Secure";
		#endregion Randomize parameters and methods

		#region Json format tags

		internal const string JsonKeyPath = "path";
		internal const string JsonKeyDomain = "domain";
		internal const string JsonKeyExpires = "expires";
		internal const string JsonKeyHttpOnly = "httpOnly";
		internal const string JsonKeySecure = "secure";

		#endregion Json format tags

		/// <summary>
		/// Fallback for expiry text that DateTime.TryParse rejects, shaped 'weekday[,] month day
		/// hh:mm:ss year zone'. Group 2 is the month name, 3 the day, 4 to 6 the time and 7 the
		/// year. The zone in group 8 is not used, and the time is taken as UTC.
		/// </summary>
		private static readonly Regex RegexExpiresAlternative = new Regex(
			@"^\s*(\w+),?\s+(\w+)\s+(\d+)\s+(\d+):(\d+):(\d+)\s+(\d+)\s+(\w+)",
			RegexOptions.Compiled);

		/// <summary>
		/// Second fallback, for 'weekday[,] day-month-year hh:mm:ss zone'. Here group 2 is the day,
		/// 3 the month name, 4 the year and 5 to 7 the time, and the zone is again not used.
		/// </summary>
		private static readonly Regex RegexExpiresAlternative2 =
			new Regex(@"^\s*(\w+),?\s+(\d+)-(\w+)-(\d+)\s+(\d+):(\d+):(\d+)\s+(\w+)",
				RegexOptions.Compiled);

		// Append selected (short version) pairs.
		private static readonly Dictionary<string, int> DictionaryMonthsAbbreviated = new Dictionary<string, int>(
			15)
		{
			["jan"] = 1,
			["feb"] = 2,
			["mar"] = 3,
			["apr"] = 4,
			["may"] = 5,
			["jun"] = 6,
			["jul"] = 7,
			["aug"] = 8,
			["sep"] = 9,
			["oct"] = 10,
			["nov"] = 11,
			["dec"] = 12
		};

		#region Properties

		private string _path;

		public string Path
		{
			get => _path;
			set => _path = value;
		}

		private string _domain;

		public string Domain
		{
			get => _domain;
			set => _domain = value;
		}

		/// <summary>
		/// DateTime.MinValue is the 'not set' marker: ToString and Write skip it, and Clear
		/// restores it.
		/// </summary>
		private DateTime _expires;

		public DateTime Expires
		{
			get => _expires;
			set => _expires = value;
		}

		private bool _httpOnly;

		public bool HttpOnly
		{
			get => _httpOnly;
			set => _httpOnly = value;
		}

		private bool _secure;

		public bool Secure
		{
			get => _secure;
			set => _secure = value;
		}

		#endregion Properties

		#region Constructors

		public HarCookie()
		{
		}

		public HarCookie(string name, string value) : base(name, value)
		{
		}

		/// <summary>
		/// Copies every field through the full constructor, so a null copyFrom throws
		/// NullReferenceException.
		/// </summary>
		public HarCookie(HarCookie copyFrom) : this(copyFrom.Name, copyFrom.Value, copyFrom.Path,
			copyFrom.Domain, copyFrom.Expires, copyFrom.HttpOnly, copyFrom.Secure)
		{
		}

		public HarCookie(string name, string value, string path, string domain, DateTime expires,
			bool httpOnly, bool secure) : base(name, value)
		{
			Path = path;
			Domain = domain;
			_expires = expires;
			_httpOnly = httpOnly;
			_secure = secure;
		}

		#endregion Constructors

		#region Parsing methods

		/// <summary>
		/// Splits a Cookie request header on ';' and keeps each 'name=value' part whose trimmed
		/// name and value are both non-empty; parts with no '=' or with '=' in first place are
		/// skipped. Example: ' a=1; b; =x; c = 2 ' gives cookies a=1 and c=2. When nothing
		/// survives, the list stays null and false is returned.
		/// </summary>
		public static bool TryParseRequest(string cookieData, out List<HarCookie> listCookies)
		{
			listCookies = null;
			if (string.IsNullOrEmpty(cookieData)) return false;

			string[] cookies = cookieData.Split(';');
			string cookieDatum, name, @value;
			int length = cookies.Length;
			for (int i = 0; i < length; i++)
			{
				cookieDatum = cookies[i].Trim();
				int index = cookieDatum.IndexOf('=');
				if (0 >= index) continue;

				name = cookieDatum.Substring(0, index).Trim();
				@value = cookieDatum.Substring(index + 1).Trim();
				if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(@value)) continue;

				if (null == listCookies) listCookies = new List<HarCookie>();
				listCookies.Add(new HarCookie(name, @value));
			}

			return null != listCookies;
		}

		/// <summary>
		/// Parses one Set-Cookie string. It succeeds only when an '=' comes after position 0 and
		/// before the first ';', so the leading part is the name=value pair and everything after
		/// that ';' is read as attributes. Example: 'sid=ab; Path=/x; Secure; HttpOnly' gives name
		/// 'sid', value 'ab', Path '/x' and both flags set. The name is not trimmed;
		/// AssignCookiesFromHeaders passes trimmed chunks.
		/// </summary>
		public static bool TryParseResponse(string cookieData, out HarCookie cookie)
		{
			cookie = null;
			if (string.IsNullOrEmpty(cookieData)) return false;

			int indexOfFirstSemicolon = cookieData.IndexOf(';');
			int indexOfFirstEquals = cookieData.IndexOf('=');
			bool isSuccess = 0 < indexOfFirstEquals &&
			                 (-1 == indexOfFirstSemicolon || indexOfFirstEquals < indexOfFirstSemicolon);
			if (isSuccess)
			{
				cookie = new HarCookie();
				cookie.Name = cookieData.Substring(0, indexOfFirstEquals);
				// With no ';' the index is -1, so this test fails and the value runs to the end of
				// the string.
				if (indexOfFirstEquals < indexOfFirstSemicolon)
					cookie.Value = cookieData.Substring(indexOfFirstEquals + 1,
						indexOfFirstSemicolon - (indexOfFirstEquals + 1));
				else cookie.Value = cookieData.Substring(indexOfFirstEquals + 1);

				if (0 < indexOfFirstSemicolon)
				{
					cookieData = cookieData.Substring(indexOfFirstSemicolon + 1);
					string[] cookies = cookieData.Split(';');
					string cookieDatum;
					int length = cookies.Length;
					DateTime dateTime;
					for (int i = 0; i < length; i++)
					{
						cookieDatum = cookies[i].Trim();
						// Skips empty parts, such as the one after a trailing ';'.
						if (cookieDatum.Length == 0) continue;

						if (cookieDatum.StartsWith("expires=", StringComparison.OrdinalIgnoreCase))
						{
							cookieDatum = cookieDatum.Substring(8).Trim();
							// The general parser runs first, using the current culture.
							// ToUniversalTime treats a result with no zone information as local
							// time.
							if (DateTime.TryParse(cookieDatum, out dateTime))
							{
								cookie.Expires = dateTime.ToUniversalTime();
							}
							else
							{
								Match match = RegexExpiresAlternative.Match(cookieDatum);
								// int.Parse and the DateTime constructor can throw on out-of-range
								// parts, such as day 31 in a 30-day month. The catch then leaves
								// Expires as it was.
								try
								{
									// The month is lowercased before lookup, so only the twelve
									// three-letter abbreviations match, in any case; a full name
									// such as 'January' does not.
									if (match.Success && DictionaryMonthsAbbreviated.TryGetValue(
										    match.Groups[2].ToString().ToLowerInvariant(),
										    out int month))
									{
										dateTime = new DateTime(int.Parse(match.Groups[7].ToString()), month,
											int.Parse(match.Groups[3].ToString()),
											int.Parse(match.Groups[4].ToString()),
											int.Parse(match.Groups[5].ToString()),
											int.Parse(match.Groups[6].ToString()), DateTimeKind.Utc);
										cookie.Expires = dateTime;
									}
									else
									{
										match = RegexExpiresAlternative2.Match(cookieDatum);
										if (match.Success &&
										    DictionaryMonthsAbbreviated.TryGetValue(
											    match.Groups[3].ToString().ToLowerInvariant(),
											    out month))
										{
											dateTime = new DateTime(int.Parse(match.Groups[4].ToString()), month,
												int.Parse(match.Groups[2].ToString()),
												int.Parse(match.Groups[5].ToString()),
												int.Parse(match.Groups[6].ToString()),
												int.Parse(match.Groups[7].ToString()), DateTimeKind.Utc);
											cookie.Expires = dateTime;
										}
									}
								}
								catch (Exception)
								{
									// Swallow..
								}
							}
						}
						else if (cookieDatum.StartsWith("path=", StringComparison.OrdinalIgnoreCase))
						{
							cookie.Path = cookieDatum.Substring(5).Trim();
						}
						else if (cookieDatum.StartsWith("domain=", StringComparison.OrdinalIgnoreCase))
						{
							cookie.Domain = cookieDatum.Substring(7).Trim();
						}
						else if (string.Equals(HarCookie.JsonKeySecure, cookieDatum,
							         StringComparison.OrdinalIgnoreCase))
						{
							cookie.Secure = true;
						}
						else if (string.Equals("httponly", cookieDatum, StringComparison.OrdinalIgnoreCase))
						{
							cookie.HttpOnly = true;
						}
					}
				}

				// A missing or empty path becomes '/', so every cookie this method returns has a
				// path.
				if (string.IsNullOrEmpty(cookie.Path)) cookie.Path = "/";
			}

			return isSuccess;
		}

		#endregion Parsing methods

		/// <summary>
		/// Builds 'name=value; path=..; domain=..; expires=..; HttpOnly; Secure' and leaves out
		/// empty or unset parts. The expiry uses the sortable 's' pattern (yyyy-MM-ddTHH:mm:ss),
		/// which carries no zone marker.
		/// </summary>
		public override string ToString()
		{
			StringBuilder output = new StringBuilder();
			output.Append(Name);
			if (!string.IsNullOrEmpty(Value))
			{
				output.AppendFormat(CultureInfo.InvariantCulture, "={0}", Value);
			}

			if (!string.IsNullOrEmpty(_path))
			{
				output.AppendFormat(CultureInfo.InvariantCulture, "; path={0}", _path);
			}

			if (!string.IsNullOrEmpty(_domain))
			{
				output.AppendFormat(CultureInfo.InvariantCulture, "; domain={0}", _domain);
			}

			if (!_expires.Equals(DateTime.MinValue))
			{
				output.AppendFormat(CultureInfo.InvariantCulture, "; expires={0}",
					_expires.ToString("s", CultureInfo.InvariantCulture));
			}

			if (_httpOnly) output.Append("; HttpOnly");
			if (_secure) output.Append("; Secure");

			return output.ToString();
		}

		#region IJsonReaderWriter related methods

		/// <summary>
		/// Adds the cookie fields to the object the base class writes. Empty strings, the MinValue
		/// expiry and false flags are left out, so readers must accept missing keys. The expiry
		/// uses the round-trip 'o' format, which keeps the DateTimeKind.
		/// </summary>
		public override void Write(out JsonObject writer)
		{
			base.Write(out writer);
			IDictionary<string, JsonObject> dictionary = writer.DictionaryObject;
			if (!string.IsNullOrEmpty(_path)) dictionary[HarCookie.JsonKeyPath] = new JsonObject(_path);
			if (!string.IsNullOrEmpty(_domain)) dictionary[HarCookie.JsonKeyDomain] = new JsonObject(_domain);
			if (!_expires.Equals(DateTime.MinValue))
				dictionary[HarCookie.JsonKeyExpires] =
					new JsonObject(_expires.ToString("o", CultureInfo.InvariantCulture));
			if (_httpOnly) dictionary[HarCookie.JsonKeyHttpOnly] = JsonObject.True;
			if (_secure) dictionary[HarCookie.JsonKeySecure] = JsonObject.True;
		}

		/// <summary>
		/// Only keys that are present are read, so a missing key keeps whatever the field held
		/// before. A present but unparseable expires sets _expires to DateTime.MinValue, because
		/// TryParse writes its out value on failure. AdjustToUniversal turns a time carrying a zone
		/// into UTC.
		/// </summary>
		public override void Read(JsonObject reader)
		{
			base.Read(reader);
			JsonObject jsonObject;

			IDictionary<string, JsonObject> dictionary = reader.DictionaryObject;
			if (null != dictionary)
			{
				if (dictionary.TryGetValue(HarCookie.JsonKeyPath, out jsonObject))
					Path = jsonObject.StringObject;
				if (dictionary.TryGetValue(HarCookie.JsonKeyDomain, out jsonObject))
					Domain = jsonObject.StringObject;
				if (dictionary.TryGetValue(HarCookie.JsonKeyExpires, out jsonObject))
					DateTime.TryParse(jsonObject.StringObject, CultureInfo.InvariantCulture,
						DateTimeStyles.AdjustToUniversal, out _expires);
				if (dictionary.TryGetValue(HarCookie.JsonKeyHttpOnly, out jsonObject))
					_httpOnly = jsonObject.BooleanObject;
				if (dictionary.TryGetValue(HarCookie.JsonKeySecure, out jsonObject))
					_secure = jsonObject.BooleanObject;
			}
		}

		#endregion IJsonReaderWriter related methods

		#region Object comparison methods

		/// <summary>
		/// Compares the base name and value, then each cookie field. Strings use ordinal,
		/// case-sensitive equality, and Expires compares ticks only, since DateTime equality
		/// ignores Kind.
		/// </summary>
		public bool Equals(HarCookie other)
		{
			bool match = base.Equals(other) && string.Equals(_path, other._path) &&
			             string.Equals(_domain, other._domain) && _expires.Equals(other._expires) &&
			             _httpOnly.Equals(other._httpOnly) && _secure.Equals(other._secure);
			return match;
		}

		#endregion Object comparison methods

		#region IRandomize related methods

		/// <summary>
		/// The base class fills the name and value first. Then each cookie field is drawn through
		/// RandomizeUtility from the caller's dictionary, passing the matching static parameter.
		/// </summary>
		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);
			Path = RandomizeUtility.RandomString(parameters, HarCookie.RandomizePath);
			Domain = RandomizeUtility.RandomString(parameters, HarCookie.RandomizeDomain);
			_expires = RandomizeUtility.RandomDateTime(parameters, HarCookie.RandomizeExpires);
			_httpOnly = RandomizeUtility.RandomBoolean(parameters, HarCookie.RandomizeHttpOnly);
			_secure = RandomizeUtility.RandomBoolean(parameters, HarCookie.RandomizeSecure);
		}

		/// <summary>
		/// Returns every cookie field to its default, including the MinValue expiry marker.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			_path = null;
			_domain = null;
			_expires = DateTime.MinValue;
			_httpOnly = false;
			_secure = false;
		}

		#endregion IRandomize related methods
	}
}
