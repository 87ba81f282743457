/*
 * Renders an HTTP header list as a raw header block for AutoMapper. The block has an optional
 * start line, one "name: value" line per entry, each ended by CRLF, and a closing empty line.
 * Header type, method, path, protocol version, status code and status text come from the mapping
 * context items under the public key constants. If the first entry is not already a start line, a
 * request or response start line is built from those items. None is built when the header type is
 * None, the version lies beyond Http2, or the first header already begins with the method or
 * version token.
 */
#region using
using System;
using AutoMapper;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Http;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
#endregion

using AutoMapperUtility = MivoRia.Hawk.Synthetic.Library.AutoMapper.AutoMapperUtility;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper
{
	public class HeaderValueResolver : IMemberValueResolver<object, object, IReadOnlyList<KeyValuePair<string, string>>, string>
	{
		/// <summary>
		/// Chooses which start line is synthesized; None turns synthesis off.
		/// </summary>
		public enum HeaderType
		{
			None = 0
			, Request
			, Response
		}
		/// <summary>
		/// Context item keys that a caller fills before mapping so a missing start line can be
		/// built.
		/// </summary>
		public const string TypeKey = "http-header-type";
		public const string MethodKey = "http-method";
		public const string VersionKey = "http-version";
		public const string PathKey = "http-uri-path";
		public const string StatusCodeKey = "http-status-code";
		public const string StatusTextKey = "http-status-text";

		private readonly string HeaderStatusLineKey = string.Empty;
		private const string CrLf = "\r\n";
		/// <summary>
		/// This table is indexed by the integer value of HttpProtocolVersion, so its order must
		/// match that enum.
		/// </summary>
		private static readonly string[] HttpVersionsTable = new[] {
			"HTTP/1.0"
			,"HTTP/1.1"
			,"HTTP/2"
		};

		public string Resolve(object source, object destination, IReadOnlyList<KeyValuePair<string, string>> sourceMember, string destinationMember, ResolutionContext context)
		{
			return Resolve(sourceMember, (IReadOnlyDictionary<string, object>)context.Items);
		}

		public string Resolve(IReadOnlyList<KeyValuePair<string, string>> sourceMember, IReadOnlyDictionary<string, object> contextItems)
		{
			var valueBuilder = new StringBuilder();
			if (sourceMember?.Count > 0)
			{
				// A first entry whose key equals HeaderStatusLineKey carries a ready start line in
				// its value; it is written alone and skipped by the loop below.
				bool bHeaderStatusLine = sourceMember[0].Key == HeaderStatusLineKey;
				if (bHeaderStatusLine)
					valueBuilder.Append($"{sourceMember[0].Value}{CrLf}");
				else
					SynthesizeMessageLineHeaderIfMissing(valueBuilder, sourceMember.First(), contextItems);

				// Without that marker every entry, including the first, is written as a header
				// line after any synthesized start line.
				var enumerable = (!bHeaderStatusLine) ? sourceMember : sourceMember.Skip(1);

				foreach (var item in enumerable)
				{
					valueBuilder.Append($"{item.Key}: {item.Value}{CrLf}");
				}

				// Ends the block with an empty line, as an HTTP header section ends with CRLF
				// CRLF.
				if (valueBuilder.Length > 0)
					valueBuilder.Append(CrLf);
			}

			return valueBuilder.ToString();
		}

		/// <summary>
		/// Compares the leading-trimmed key and value with the token, ignoring case under the
		/// current culture. A true result means the first header already looks like a start line,
		/// e.g. value "GET /a HTTP/1.1" with token "GET".
		/// </summary>
		private bool FirstHeaderStartsWithToken(KeyValuePair<string, string> firstHeader, string token)
		{
			var key = firstHeader.Key.TrimStart();
			var value = firstHeader.Value.TrimStart();
			return key.IndexOf(token, StringComparison.CurrentCultureIgnoreCase) == 0
				   || value.IndexOf(token, StringComparison.CurrentCultureIgnoreCase) == 0;
		}

		private void SynthesizeMessageLineHeaderIfMissing(StringBuilder sb, KeyValuePair<string, string> firstHeader
			, IReadOnlyDictionary<string, object> contextItems)
		{
			var headerType = AutoMapperUtility.GetValueObjectFromDictionary<HeaderType>(contextItems, TypeKey);
			if (headerType == HeaderType.None)
				return;

			var version = AutoMapperUtility.GetValueObjectFromDictionary<HttpProtocolVersion>(contextItems, VersionKey);
			// Versions after Http2 have no table entry, so no start line is added.
			if (version > HttpProtocolVersion.Http2)
				return;

			var httpVersionString = HttpVersionsTable[(int)version];

			var messageLine = headerType == HeaderType.Request
				? SynthesizeRequestHeaderMessageLine(firstHeader, httpVersionString, contextItems)
				: SynthesizeResponseHeaderMessageLine(firstHeader, httpVersionString, contextItems);
			if (!string.IsNullOrEmpty(messageLine))
				sb.Append($"{messageLine}{CrLf}");
		}

		private string SynthesizeRequestHeaderMessageLine(KeyValuePair<string, string> firstHeader, string httpVersionStr
			, IReadOnlyDictionary<string, object> contextItems)
		{
			string ret = null;
			var method = AutoMapperUtility.GetValueObjectFromDictionary<HttpMethod>(contextItems, MethodKey);
			// Uppercased so it matches start-line form and the token check: "get" becomes "GET".
			string methodString = method.Method.ToUpperInvariant();

			if (FirstHeaderStartsWithToken(firstHeader, methodString))
				return ret;

			var path = AutoMapperUtility.GetValueObjectFromDictionary<string>(contextItems, PathKey);
			// A slash is put before the stored path: GET, path "index.html" and "HTTP/1.1" give
			// "GET /index.html HTTP/1.1".
			ret = $"{methodString} /{path} {httpVersionStr}";
			return ret;
		}

		private string SynthesizeResponseHeaderMessageLine(KeyValuePair<string, string> firstHeader, string httpVersionStr
			, IReadOnlyDictionary<string, object> contextItems)
		{
			string ret = null;
			if (FirstHeaderStartsWithToken(firstHeader, httpVersionStr))
				return ret;

			var statusCode = AutoMapperUtility.GetValueObjectFromDictionary<System.Net.HttpStatusCode>(contextItems, StatusCodeKey);
			// A missing status text gives null, which leaves a trailing space after the code.
			string statusText = AutoMapperUtility.GetValueObjectFromDictionary<string>(contextItems, StatusTextKey)?.ToUpperInvariant();

			// E.g. "HTTP/1.1", NotFound (404) and text "Not Found" give "HTTP/1.1 404 NOT FOUND".
			ret = $"{httpVersionStr} {(int)statusCode} {statusText}";
			return ret;
		}
	}
}
