/*
 * Static helpers for URLs and hosts: creating a Uri while also rejecting absolute URIs with an
 * empty host, correcting redirect ports, parsing hosts and IP addresses with a DNS lookup,
 * comparing URLs while tolerating a trailing slash and percent-encoding, resolving relative URLs
 * to absolute ones, slicing scheme, authority, path, query and segments out of URL text, and
 * scanning HTML by hand. ParseHtmlUrls walks the markup tag by tag and tests each start tag
 * against RegexChecks. It hands each candidate to ApplyUrl, which parses the tag's attributes,
 * moves the parent path on a base element, resolves relative values through
 * ConvertRelativeToAbsoluteUrl against the path from GetUrlParentPath, and calls the caller's
 * delegate for http and https results. There is no mutable static state; the scanner keeps its
 * state in locals and passes the parent path by ref.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace MivoRia.Common.Core.Web
{
	#region Using directives

	#endregion

	public static class UrlUtility
	{
		#region Definitions

		public const string SchemeColonSlashes = @"://";
		public const string SchemeHttpWithoutColonSlashes = @"http";
		public const string SchemeHttpsWithoutColonSlashes = @"https";
		/// <summary>
		/// SchemeHttp and SchemeHttps include the "://" suffix, while the WithoutColonSlashes forms
		/// are the bare scheme names that GetPortString compares against.
		/// </summary>
		public const string SchemeHttp = SchemeHttpWithoutColonSlashes + SchemeColonSlashes;
		public const string SchemeHttps = SchemeHttpsWithoutColonSlashes + SchemeColonSlashes;
		/// <summary>
		/// AreUrlsEqual decodes and retries at most this many times, so "%252520" can be unwrapped
		/// through "%2520" and "%20" down to a space, but no further.
		/// </summary>
		private const int MaxUrlDecodeRecursions = 3;
		/// <summary>
		/// Matches an attribute value in one of two forms: quoted text with optional leading
		/// whitespace and no quote inside, or a run of non-whitespace characters. The quotes stay
		/// in the capture and are removed later by ParseUrlQuotes. UrlPatternAndMore adds a group
		/// that captures the rest of the tag.
		/// </summary>
		private const string UrlPattern = @"(\s*[""'][^""']+[""']|\S+)";
		private const string UrlPatternAndMore = UrlPattern + @"(.*)";
		private const string HtmlElementTypeBase = "base";
		private const string HtmlElementTypeLink = "link";
		private const string HtmlElementTypeLinkAttributeRel = "rel";
		private const string HtmlElementTypeLinkAttributeRelIcon = "icon";
		private const string HtmlElementTypeLinkAttributeRelStylesheet = "stylesheet";
		private const string HtmlElementTypeObject = "object";
		private const string HtmlElementTypeStyle = "style";
		private const string HtmlElementTypeStyleAttributeTypeCss = "text/css";
		private const string SecondLevelDomainMatchPattern = @"([\w\-]+\.)?(?<secondLevelDomain>([\w\-]+))\.[a-z]{2,3}(\.[a-z]{2})?$";

		#endregion

		#region Public

		#region UriTryCreate and SafeTryCreate

		/// <summary>
		/// Wraps Uri.TryCreate and also fails when the result is absolute but has an empty Host. On
		/// failure result is null.
		/// </summary>
		public static bool UriTryCreate(string uriString, UriKind uriKind, out Uri result)
		{
			bool bIsCreated = Uri.TryCreate(uriString, uriKind, out Uri uri) && IsUriRelativeOrHostValid(uri);
			result = bIsCreated ? uri : null;
			return bIsCreated;
		}

		/// <summary>
		/// Applies the same host check as the string overload, to the combination of a base and a
		/// relative Uri.
		/// </summary>
		public static bool UriTryCreate(Uri baseUri, Uri relativeUri, out Uri result)
		{
			bool bIsCreated = Uri.TryCreate(baseUri, relativeUri, out Uri uri) && IsUriRelativeOrHostValid(uri);
			result = bIsCreated ? uri : null;
			return bIsCreated;
		}

		public static bool UriTryCreate(Uri baseUri, string relativeUri, out Uri result)
		{
			bool bIsCreated = Uri.TryCreate(baseUri, relativeUri, out Uri uri) && IsUriRelativeOrHostValid(uri);
			result = bIsCreated ? uri : null;
			return bIsCreated;
		}

		/// <summary>
		/// Relative URIs always pass; absolute ones need a non-empty Host.
		/// </summary>
		private static bool IsUriRelativeOrHostValid(Uri uri)
		{
			return !uri.IsAbsoluteUri || !string.IsNullOrEmpty(uri.Host);
		}

		/// <summary>
		/// For RelativeOrAbsolute the absolute reading is tried first and the relative one only
		/// when that fails, so each attempt goes through the host check. Any other kind goes
		/// straight to UriTryCreate.
		/// </summary>
		public static bool SafeTryCreate(string uriString, UriKind uriKind, out Uri result)
		{
			if (uriKind != UriKind.RelativeOrAbsolute)
			{
				return UriTryCreate(uriString, uriKind, out result);
			}

			bool bSuccess = UriTryCreate(uriString, UriKind.Absolute, out result);
			return bSuccess ? bSuccess : UriTryCreate(uriString, UriKind.Relative, out result);
		}


		public static Uri ApplyRedirectionUrlPortOverride(Uri parentUrl, Uri redirUrl)
		{
			Uri redirUrlFixed = redirUrl;
			string parentUrlScheme = parentUrl.Scheme;
			string redirUrlScheme = redirUrl.Scheme;
			string parentUrlHost = parentUrl.Host;
			string redirUrlHost = redirUrl.Host;
			int parentUrlPort = parentUrl.Port;
			if ((parentUrlScheme == redirUrlScheme) && (parentUrlHost == redirUrlHost) && (UrlUtility.GetDefaultPortForScheme(parentUrlScheme) != parentUrlPort) && (UrlUtility.GetDefaultPortForScheme(redirUrlScheme) == redirUrl.Port))
			{
				var uriBuilder = new UriBuilder(redirUrl);
				uriBuilder.Port = parentUrlPort;
				redirUrlFixed = uriBuilder.Uri;
			}
			return redirUrlFixed;
		}

		/// <summary>
		/// Returns redirUrl unchanged when the parent string is not a valid absolute URL.
		/// </summary>
		public static Uri ApplyRedirectionUrlPortOverride(string parentUrlStr, Uri redirUrl)
		{
			return UriTryCreate(parentUrlStr, UriKind.Absolute, out Uri parentUrl) ? UrlUtility.ApplyRedirectionUrlPortOverride(parentUrl, redirUrl) : redirUrl;
		}

		/// <summary>
		/// Returns null when either string fails to parse as an absolute URL with a host.
		/// </summary>
		public static Uri ApplyRedirectionUrlPortOverride(string parentUrlStr, string redirUrlStr)
		{
			Uri parentUrl = null, result = null;
			return UriTryCreate(parentUrlStr, UriKind.Absolute, out parentUrl) && UriTryCreate(redirUrlStr, UriKind.Absolute, out result) ? UrlUtility.ApplyRedirectionUrlPortOverride(parentUrl, result) : null;
		}

		#endregion

		#region Others..

		/// <summary>
		/// Tries three readings in turn. A full absolute URL sets host and port from the Uri, and
		/// sets address only when the host is an IP literal. A bare IP literal sets address and
		/// leaves host and port alone. Otherwise a name:port form is split.
		/// </summary>
		public static bool TryParse(ref string host, out IPAddress address, ref int port)
		{
			bool bSuccess = UriTryCreate(host, UriKind.Absolute, out Uri uri);
			if (bSuccess)
			{
				host = uri.Host;
				port = uri.Port;
				IPAddress.TryParse(host, out address);
			}
			else if (IPAddress.TryParse(host, out address))
			{
				bSuccess = true;
			}
			else
			{
				// bSuccess is not set on this path, so the method returns false even when the
				// regex matched; the split host and port reach the caller only through the ref
				// parameters. "myhost:8080" gives host "myhost" and port 8080.
				Match matchHostWithPort = RegexHostWithPort.Match(host);
				if (matchHostWithPort.Success)
				{
					host = matchHostWithPort.Groups[1].ToString();
					// The pattern allows at most five digits, so int.Parse cannot overflow here.
					port = int.Parse(matchHostWithPort.Groups[2].ToString(), CultureInfo.InvariantCulture);
					IPAddress.TryParse(host, out address);
				}
			}

			return bSuccess;
		}

		/// <summary>
		/// Replaces a full URL in host with its Host part and returns an IP literal directly. Any
		/// other name is resolved through DNS, and the first address of the answer is taken
		/// whatever its family.
		/// </summary>
		public static IPAddress GetIPAddressFromHost(ref string host)
		{
			if (UriTryCreate(host, UriKind.Absolute, out Uri uri))
				host = uri.Host;

			IPAddress ipAddress = null;
			if (!IPAddress.TryParse(host, out ipAddress))
			{
				ipAddress = Dns.GetHostEntry(host).AddressList[0];
			}
			return ipAddress;
		}

		/// <summary>
		/// Works like the overload above but prefers the requested family, told apart by byte
		/// length: 16 for IPv6, 4 for IPv4. When no address has that length, the first DNS entry is
		/// kept.
		/// </summary>
		public static IPAddress GetIPAddressFromHost(bool isIPv6Enabled, ref string host)
		{
			if (UriTryCreate(host, UriKind.Absolute, out Uri uri))
				host = uri.Host;

			IPAddress ipAddress = null;
			if (!IPAddress.TryParse(host, out ipAddress))
			{
				IPAddress[] ipAddresses = Dns.GetHostEntry(host).AddressList;
				ipAddress = ipAddresses[0];
				int addressLengthRequested = isIPv6Enabled ? 16 : 4;

				if (ipAddress.GetAddressBytes().Length != addressLengthRequested)
				{
					foreach (IPAddress ipAddressCandidate in ipAddresses)
					{
						if (ipAddressCandidate.GetAddressBytes().Length == addressLengthRequested)
						{
							ipAddress = ipAddressCandidate;
							break;
						}
					}
				}
			}
			return ipAddress;
		}

		/// <summary>
		/// Defaults to a case-insensitive ordinal comparison; the private overload describes which
		/// differences are tolerated.
		/// </summary>
		public static bool AreUrlsEqual(string url1, string url2)
		{
			return AreUrlsEqual(url1, url2, 0, StringComparison.OrdinalIgnoreCase);
		}

		public static bool AreUrlsEqual(string url1, string url2, StringComparison comparison)
		{
			return AreUrlsEqual(url1, url2, 0, comparison);
		}

		/// <summary>
		/// The bytes are always decoded as UTF-8, whatever charset the page declares.
		/// </summary>
		public static void ParseHtmlUrls(byte[] htmlData, string urlParent, HandleParsedUriDelegate delHandleParsedUri)
		{
			if ((htmlData == null) || (htmlData.Length == 0))
				return;

			ParseHtmlUrls(Encoding.UTF8.GetString(htmlData), urlParent, delHandleParsedUri);
		}

		/// <summary>
		/// A single forward scan by string positions, with no DOM. Tags the regexes don't recognize
		/// are skipped without error.
		/// </summary>
		public static void ParseHtmlUrls(string htmlContent, string urlParent, HandleParsedUriDelegate delHandleParsedUri)
		{
			if (String.IsNullOrEmpty(htmlContent))
				return;

			// One dictionary serves every element: ApplyUrl clears and refills it before each
			// callback, so a handler must copy any entries it wants to keep.
			var dictionaryAttributes = new Dictionary<string, string>();

			bool bIsClosedElement;
			int nPType1 = 0, nPType2 = 0, nPType3 = 0;
			int nHTMLElementEndOfStartTag = -1;
			int nScriptFrameDepth = 0;
			int nPos = 0;
			int nPType4;
			Match matchHtmlElement;
			string htmlElement;
			string htmlElementTypeLower;
			string htmlElementAttributes;
			string htmlElementScriptOrFrameType = null;
			string url = null;
			string urlParentPath = null;
			string htmlElementAttributesLast = null;
			string htmlElementAttributesIcon = null;
			Uri uri = null;
			// With a usable absolute parent, relative URLs can be resolved, so both kinds are
			// accepted; otherwise only absolute URLs will parse.
			UriKind uriKindDefault = ((!String.IsNullOrEmpty(urlParent) && UriTryCreate(urlParent, UriKind.Absolute, out uri))) ? UriKind.RelativeOrAbsolute : UriKind.Absolute;

			if (uri != null)
			{
				url = uri.ToString();
				if (!String.IsNullOrEmpty(url))
				{
					urlParentPath = UrlUtility.GetUrlParentPath(uri);
				}

				// When no parent path can be derived, relative values have nothing to resolve
				// against and are rejected.
				if (urlParentPath == null)
				{
					uriKindDefault = UriKind.Absolute;
				}
			}

			// nPos is the scan position and becomes -1 when nothing is left.
			// nHTMLElementEndOfStartTag caches the next '<' found while handling the previous tag,
			// so the next pass starts there without searching again.
			while ((-1 < nPos) && (nPos < htmlContent.Length))
			{
				nPType1 = ((-1 == nHTMLElementEndOfStartTag) ? htmlContent.IndexOf('<', nPos) : nHTMLElementEndOfStartTag);

				if (-1 == nPType1)
				{
					// End of html content
					break;
				}

				nPos = nPType1 = nPType1 + 1;
				// nPType2 is the closing '>' of this candidate tag; when no '>' remains the scan
				// stops.
				nPType2 = htmlContent.IndexOf('>', nPos);

				// Determine if valid html element
				if (0 >= nPType2)
				{
					if (-1 == nPType2)
					{
						// Unmatched html element
						break;
					}

					nHTMLElementEndOfStartTag = -1;
				}
				else
				{
					// A second '<' before this '>' means the first '<' does not open a complete
					// tag. Plain text resumes at the inner '<'. "<!" without "--" skips past the
					// '>'. "<!--" skips past the next "-->", and the scan ends when none follows.
					nHTMLElementEndOfStartTag = htmlContent.IndexOf('<', nPos);

					if ((-1 < nHTMLElementEndOfStartTag) && (nHTMLElementEndOfStartTag < nPType2))
					{
						if (htmlContent[nPos] != '!')
						{
							nPos = nHTMLElementEndOfStartTag;
						}
						else if (nPos != htmlContent.IndexOf("!--", nPos))
						{
							nPos = nPType2 + 1;
							nHTMLElementEndOfStartTag = -1;
						}
						else
						{
							// Comment
							nPos += 1;
							nHTMLElementEndOfStartTag = -1;

							nPType3 = htmlContent.IndexOf("-->", nPos);
							if (0 <= nPType3)
								nPos = nPType3 + 3;
							else
								nPos = -1;
						}

						continue;
					}

					// The tag text between '<' and '>', trimmed; for "<img src=a.png>" it is "img
					// src=a.png". nPos moves to the next '<' already found, which is -1 after the
					// last tag and ends the loop once this tag is handled.
					htmlElement = htmlContent.Substring(nPos, nPType2 - nPType1).Trim();
					nPType3 = nPos;
					nPos = nHTMLElementEndOfStartTag;
					bIsClosedElement = false;

					// "<>" and whitespace-only tags are skipped.
					if (0 >= htmlElement.Length)
						continue;

					// End tags matter only for closing a script, noscript, frame or iframe scope.
					// The depth falls only when the end tag names the same kind as the opener,
					// ignoring case.
					if (htmlElement[0] == '/')
					{
						// End tag
						if (0 < nScriptFrameDepth)
						{
							matchHtmlElement = RegexHtmlElementScriptOrFrameEnd.Match(htmlElement);
							if (matchHtmlElement.Success && htmlElementScriptOrFrameType.Equals(matchHtmlElement.Groups[1].ToString(), StringComparison.OrdinalIgnoreCase))
								nScriptFrameDepth -= 1;
						}

						continue;
					}
					else if (htmlElement[0] == '!')
					{
						// A comment can contain '>' characters, so the scan jumps past the next
						// "-->" instead of the first '>'. For "<!-- a > b -->" the tag text ends
						// at " a ", yet scanning resumes after the real end.
						if (0 == htmlElement.IndexOf("!--", 0))
						{
							// Comment
							nPType3 += 1;
							nHTMLElementEndOfStartTag = -1;

							nPType3 = htmlContent.IndexOf("-->", nPType3);
							if (0 <= nPType3)
								nPos = nPType3 + 3;
							else
								nPos = -1;
						}

						continue;
					}

					// A trailing '/' marks a self-closing tag. It is removed so the URL regexes
					// don't capture it, and such a tag never opens a script or frame scope below.
					if (htmlElement[htmlElement.Length - 1] == '/')
					{
						// Empty tag
						bIsClosedElement = true;
						htmlElement = htmlElement.Substring(0, htmlElement.Length - 1);
					}

					// In the element regexes '.' does not match '\n', so without this step
					// attributes on later lines of a multi-line tag would be missed.
					htmlElement = htmlElement.Replace('\n', ' ');

					// The regexes are tried in RegexChecks order, and the loop ends at the first
					// one that matches, whether or not a URL is reported. Group 1 is the element
					// name as written (later comparisons ignore case). Group 3 is the URL
					// attribute's value. Groups 2 and 4, the attributes before and after it, are
					// joined for ApplyUrl.
					foreach (Regex addedRegex in RegexChecks)
					{
						matchHtmlElement = addedRegex.Match(htmlElement);
						if (matchHtmlElement.Success)
						{
							url = null;

							htmlElementTypeLower = matchHtmlElement.Groups[1].ToString();
							htmlElementAttributes = (matchHtmlElement.Groups[2].ToString() + ' ' + matchHtmlElement.Groups[4].ToString()).Trim();
							string sURL = ParseUrlQuotes(matchHtmlElement.Groups[3].ToString());

							if (string.IsNullOrEmpty(sURL)) break;

							// Inside a script, noscript, frame or iframe scope nothing is
							// reported. The opening tag's own URL is handled before the depth is
							// raised below, so "<script src=x>" is still reported.
							if (0 < nScriptFrameDepth)
							{
								break;
							}

							// For a style element the matched value is its type attribute. Only
							// "text/css" leads to scanning the text between the '>' and the next
							// '<' for leading @import rules.
							if (htmlElementTypeLower.Equals(HtmlElementTypeStyle, StringComparison.OrdinalIgnoreCase))
							{
								if (sURL.Equals(HtmlElementTypeStyleAttributeTypeCss, StringComparison.OrdinalIgnoreCase))
								{
									// The length is positive only when another '<' follows, so a
									// style block at the very end of the content is not scanned.
									if (((nHTMLElementEndOfStartTag - 1) - nPType2) > 0)
									{
										var htmlElementStyleContent = htmlContent.Substring(nPType2 + 1, (nHTMLElementEndOfStartTag - 1) - nPType2).Trim();

										// Each pass removes one @import rule from the front, and
										// the first text that isn't an @import ends the scan.
										// "@import url("a.css"); @import 'b.css';" yields "a.css"
										// and then "b.css".
										while (htmlElementStyleContent.Length > 0)
										{
											matchHtmlElement = RegexHtmlElementStyleContentImport.Match(htmlElementStyleContent);
											if (matchHtmlElement.Success)
											{
												url = UrlUtility.ParseUrlQuotes(matchHtmlElement.Groups[1].ToString());
												if (!string.IsNullOrEmpty(url))
												{
													ApplyUrl(url, urlParent, ref urlParentPath, htmlElementTypeLower, dictionaryAttributes, uriKindDefault,
														htmlElementAttributes, delHandleParsedUri);
												}
												htmlElementStyleContent = htmlElementStyleContent.Substring(matchHtmlElement.Groups[0].ToString().Length).Trim();
											}
											else
											{
												break;
											}
										}
										// Clears url so the style element itself is not passed to
										// ApplyUrl below.
										url = null;
									}
								}
							}
							else if (htmlElementTypeLower.Equals(HtmlElementTypeObject, StringComparison.OrdinalIgnoreCase))
							{
								int nPType;
								nPType1 = nPType2;
								string htmlObjectContent = htmlContent.Substring(nPType2 + 1);
								// Each CR or LF becomes exactly one space, so offsets still line
								// up with htmlContent, which the nPos update after the loop relies
								// on.
								htmlObjectContent = RegexReplaceWhitespace.Replace(htmlObjectContent, " ");
								matchHtmlElement = RegexHtmlElementObjectEnd.Match(htmlObjectContent);

								if (matchHtmlElement.Success)
								{
									htmlObjectContent = matchHtmlElement.Groups[1].ToString();
								}
								else
								{
									htmlObjectContent = string.Empty;
								}

								nPType4 = 0;

								while (nPType4 < htmlObjectContent.Length)
								{
									nPType = htmlObjectContent.IndexOf('<', nPType4);

									// Stops at the end of the content, at a final lone '<', or at
									// a nested "/object" tag.
									if ((-1 == nPType) || (nPType == (htmlObjectContent.Length - 1))
										|| (htmlObjectContent.Substring(nPType + 1).Trim().IndexOf("/object", 0, StringComparison.OrdinalIgnoreCase) == 0))
									{
										break;
									}

									nPType2 = htmlObjectContent.IndexOf('>', nPType);

									if (-1 == nPType2)
									{
										break;
									}

									if ((nPType2 - nPType) == 1)
									{
										nPType4 = nPType2 + 1;
										continue;
									}

									// The tag text runs from after '<' through the '>'. The name
									// may come before or after the value attribute, so both group
									// 2 and group 4 are checked.
									string htmlObjectTag = htmlObjectContent.Substring(nPType + 1, nPType2 - nPType);
									matchHtmlElement = RegexHtmlElementObjectParam.Match(htmlObjectTag, 0, htmlObjectTag.Length);

									if (matchHtmlElement.Success)
									{
										if (RegexHtmlElementObjectParamNameMovie.Match(matchHtmlElement.Groups[2].ToString()).Success ||
											RegexHtmlElementObjectParamNameMovie.Match(matchHtmlElement.Groups[4].ToString()).Success)
										{
											url = ParseUrlQuotes(matchHtmlElement.Groups[3].ToString());
											break;
										}

										nPType4 = nPType2 + 1;
										continue;
									}
									else
									{
										nPType4 = nPType2 + 1;
										continue;
									}
								}

								// nPType1 still holds the object's '>' index, saved before the
								// loop, so nPos lands on the '<' of the closing object tag, which
								// the next pass skips as an end tag.
								if (0 < htmlObjectContent.Length)
								{
									nPos = nPType1 + htmlObjectContent.Length + 1;
									nHTMLElementEndOfStartTag = -1;
								}
							}
							else
							{
								// Any other element reports its matched value, except icon links.
								// Only the first icon link is kept, with its attributes, and it is
								// reported after the whole document is scanned; later icon links
								// are ignored.
								url = sURL;
								if (htmlElementTypeLower.Equals(HtmlElementTypeLink, StringComparison.OrdinalIgnoreCase) && RegexHtmlElementLinkRelIcon.Match(htmlElementAttributes).Success)
								{
									if (htmlElementAttributesLast == null)
									{
										htmlElementAttributesLast = url;
										htmlElementAttributesIcon = htmlElementAttributes;
									}
									break;
								}
							}

							if (url != null)
							{
								ApplyUrl(url, urlParent, ref urlParentPath, htmlElementTypeLower, dictionaryAttributes, uriKindDefault,
									htmlElementAttributes, delHandleParsedUri);
							}

							break;
						}
					}

					// A script, noscript, frame or iframe tag that is not self-closing opens a
					// scope. A nested tag raises the depth only when it is the same kind as the
					// outer one. The match is on a name prefix, so "frameset" counts as "frame".
					// "<iframe><iframe></iframe></iframe>" moves the depth through 1, 2, 1, 0.
					if (!bIsClosedElement)
					{
						matchHtmlElement = RegexHtmlElementScriptOrFrameStart.Match(htmlElement);

						if (matchHtmlElement.Success)
						{
							// Detected bounding frame or script tag
							if (0 == nScriptFrameDepth)
							{
								htmlElementScriptOrFrameType = matchHtmlElement.Groups[1].ToString();
								nScriptFrameDepth = 1;
							}
							else if (htmlElementScriptOrFrameType.Equals(matchHtmlElement.Groups[1].ToString(), StringComparison.OrdinalIgnoreCase))
							{
								nScriptFrameDepth += 1;
							}
						}
					}
				}
			}

			// The deferred icon is reported last, typed as a link element.
			if (htmlElementAttributesLast != null)
			{
				ApplyUrl(htmlElementAttributesLast, urlParent, ref urlParentPath, HtmlElementTypeLink, dictionaryAttributes, uriKindDefault,
					htmlElementAttributesIcon, delHandleParsedUri);
			}
		}

		public static string ResolveUrl(string parentUrlPath, string urlPath, bool filterAnchorMark)
		{
			string url = null;

			if (!String.IsNullOrEmpty(urlPath))
			{
				if (filterAnchorMark)
				{
					// Named anchor
					int sIndex = urlPath.IndexOf('#');
					if (0 <= sIndex)
						urlPath = urlPath.Substring(0, sIndex);

					// %23
					sIndex = urlPath.IndexOf("%23");
					if (0 <= sIndex)
						urlPath = urlPath.Substring(0, sIndex);
				}

				if (!String.IsNullOrEmpty(urlPath) && SafeTryCreate(urlPath, UriKind.RelativeOrAbsolute, out Uri uri))
				{
					if (uri.IsAbsoluteUri || String.IsNullOrEmpty(parentUrlPath))
					{
						url = urlPath;
					}
					else
					{
						url = UrlUtility.ConvertRelativeToAbsoluteUrl(parentUrlPath, urlPath);
					}
				}
			}

			return url;
		}

		/// <summary>
		/// Expects parentUrlPath in the form GetUrlParentPath returns: scheme and authority plus a
		/// directory without a trailing slash. Each pass either builds the result or strips one
		/// "./" or "../" prefix. When nothing gets built, as for "../", the parent itself is
		/// returned.
		/// </summary>
		public static string ConvertRelativeToAbsoluteUrl(string parentUrlPath, string relativeUrl)
		{
			var sb = new StringBuilder();
			int sIndex = -1;
			bool bFlag = false;
			bool bFirstFlag = true;

			while ((0 < relativeUrl.Length) && (sb.Length == 0))
			{
				switch (relativeUrl[0])
				{
					case '/':
						if (bFirstFlag && (1 < relativeUrl.Length) && relativeUrl[1].Equals('/'))
						{
							// Scheme
							sIndex = parentUrlPath.IndexOf(':');
							if (0 < sIndex)
							{
								sb.AppendFormat(CultureInfo.InvariantCulture, "{0}{1}", parentUrlPath.Substring(0, sIndex + 1), relativeUrl);
								break;
							}
						}

						sIndex = (SchemeHttps.Length < parentUrlPath.Length) ? parentUrlPath.IndexOf('/', SchemeHttps.Length) : -1;
						if (0 <= sIndex)
							sb.AppendFormat(CultureInfo.InvariantCulture, "{0}{1}", parentUrlPath.Substring(0, sIndex + 1), relativeUrl.Substring(1));
						else
							sb.AppendFormat(CultureInfo.InvariantCulture, "{0}{1}", parentUrlPath, relativeUrl);
						break;

					case '.':
						if (1 < relativeUrl.Length)
						{
							switch (relativeUrl[1])
							{
								case '/':
									// "./x" is stripped and appended in the same pass, giving
									// parent + "/x".
									relativeUrl = relativeUrl.Substring(2);
									bFlag = true;
									break;

								case '.':
									if ((2 < relativeUrl.Length) && relativeUrl[2].Equals('/'))
									{
										relativeUrl = relativeUrl.Substring(3);
										sIndex = parentUrlPath.LastIndexOf('/');
										if (SchemeHttps.Length < sIndex)
											parentUrlPath = parentUrlPath.Substring(0, sIndex);
									}
									else
									{
										bFlag = true;
									}

									break;

								default:
									bFlag = true;
									break;
							}

							if (bFlag)
							{
								sb.AppendFormat(CultureInfo.InvariantCulture, "{0}/{1}", parentUrlPath, relativeUrl);
							}
						}
						else
						{
							// A lone "." resolves to the parent itself.
							sb.Append(parentUrlPath);
						}

						break;

					default:
						sb.AppendFormat(CultureInfo.InvariantCulture, "{0}/{1}", parentUrlPath, relativeUrl);
						break;
				}

				if (bFirstFlag)
					bFirstFlag = false;
			}

			if (sb.Length == 0)
				sb.Append(parentUrlPath);

			return sb.ToString();
		}

		/// <summary>
		/// Text containing any %XX escape or '+' counts as already encoded and is returned
		/// unchanged. Otherwise each '&amp;'-separated key=value pair gets only its value encoded,
		/// and a pair without '=' is encoded whole: "q=a b&amp;x" becomes "q=a+b&amp;x". Separators
		/// are rebuilt from the builder's length, so "&amp;a=1" becomes "a=1".
		/// </summary>
		public static string UrlEncodeData(string data)
		{
			string returnString = data;

			if (data != null && !RegexUrlEncoded.Match(data).Success)
			{
				var sb = new StringBuilder(2 * data.Length);
				Match m;

				string[] pairs = data.Split('&');
				foreach (string pair in pairs)
				{
					m = RegexCgiKeyValuePair.Match(pair);
					if (0 < sb.Length)
						sb.Append('&');

					if (m.Success)
					{
						sb.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}", m.Groups[1].ToString(), HttpUtility.UrlEncode(m.Groups[2].ToString()));
					}
					else
					{
						sb.Append(HttpUtility.UrlEncode(pair));
					}
				}

				returnString = sb.ToString();
			}

			return returnString;
		}

		/// <summary>
		/// Returns null unless url is an absolute URL with a host.
		/// </summary>
		public static string GetUrlParentPath(string url)
		{
			string urlParentPath = null;

			if (UriTryCreate(url, UriKind.Absolute, out Uri uri))
				urlParentPath = UrlUtility.GetUrlParentPath(uri);

			return urlParentPath;
		}

		public static string GetUrlParentPath(Uri uri)
		{
			StringBuilder sb = null;

			if (uri != null && !String.IsNullOrEmpty(uri.ToString()))
			{
				sb = new StringBuilder();
				sb.AppendFormat(CultureInfo.InvariantCulture, "{0}://{1}", uri.Scheme, uri.Authority);

				string strUriAbsolutePath = uri.AbsolutePath;
				int nLastSlashPos = strUriAbsolutePath.LastIndexOf('/');
				if (0 < nLastSlashPos)
					sb.Append(strUriAbsolutePath, 0, nLastSlashPos);
			}

			return sb != null ? sb.ToString() : null;
		}

		/// <summary>
		/// Trims, then removes one leading quote of either kind. If a trailing quote is also
		/// present, that one goes too and the inside is trimmed again; the two quotes need not
		/// match. "  'a b.png' " gives "a b.png", "\"x" gives "x", and a lone quote gives an empty
		/// string.
		/// </summary>
		public static string ParseUrlQuotes(string url)
		{
			if (url == null)
			{
				return url;
			}

			string trimmedUrl = url.Trim();
			int nLen = trimmedUrl.Length;

			if (0 < nLen)
			{
				char endingChar = trimmedUrl[0];

				// Remove starting quote
				if (endingChar.Equals('"') || endingChar.Equals('\''))
				{
					trimmedUrl = trimmedUrl.Substring(1);

					if (0 < (nLen -= 1))
					{
						endingChar = trimmedUrl[nLen -= 1];

						// Remove ending quote
						if (endingChar.Equals('"') || endingChar.Equals('\''))
						{
							if (0 < nLen)
								trimmedUrl = trimmedUrl.Substring(0, nLen).Trim();
							else
								trimmedUrl = String.Empty;
						}
					}
				}
			}

			return trimmedUrl;
		}

		/// <summary>
		/// Compares case-insensitively and returns 0 for null, empty or unlisted schemes.
		/// </summary>
		public static int GetDefaultPortForScheme(string urlScheme)
		{
			int port = 0;

			if (!string.IsNullOrEmpty(urlScheme))
			{
				urlScheme = urlScheme.ToLowerInvariant();
				if (urlScheme == Uri.UriSchemeHttp)
					port = 80;
				else if (urlScheme == Uri.UriSchemeHttps)
					port = 443;
				else if (urlScheme == Uri.UriSchemeFtp)
					port = 20;
			}

			return port;
		}

		public static string GetPortString(Uri uri)
		{
			var portString = string.Empty;

			if (null == uri)
				return portString;
			else
				return GetPortString(uri.Scheme, uri.Port);
		}

		/// <summary>
		/// Takes the scheme from the text before "://" and the port from a full Uri parse. A failed
		/// parse gives port 0 and so an empty string.
		/// </summary>
		public static string GetPortString(this string url)
		{
			string portString = string.Empty;

			if (!string.IsNullOrEmpty(url))
				portString = GetPortString(GetSchemeFromUrl(url), GetPortFromUrl(url));

			return portString;
		}

		/// <summary>
		/// Leaves out the port when it is the scheme's default or not positive. The scheme match is
		/// exact and case-sensitive: ("http", 80) gives "", ("http", 8080) gives ":8080", and
		/// ("ftp", 21) gives ":21".
		/// </summary>
		public static string GetPortString(string scheme, int port)
		{
			string portString = string.Empty;

			switch (scheme)
			{
				case SchemeHttpWithoutColonSlashes:
					if (port == 80) port = 0;
					break;

				case SchemeHttpsWithoutColonSlashes:
					if (port == 443) port = 0;
					break;
			}

			if (0 < port)
				portString = string.Format(CultureInfo.InvariantCulture, ":{0}", port);

			return portString;
		}

		public static string GetSecondLevelDomainFromHost(string host)
		{
			string secondLevelDomain = null;
			IPAddress ipAddress = null;
			Match matchHost = null;

			if (!string.IsNullOrEmpty(host))
			{
				matchHost = Regex.Match(host, UrlUtility.SecondLevelDomainMatchPattern, RegexOptions.IgnoreCase);
				if (matchHost.Success)
					secondLevelDomain = matchHost.Groups["secondLevelDomain"].ToString();
				else if (IPAddress.TryParse(host, out ipAddress))
					secondLevelDomain = ipAddress.ToString();
			}

			return secondLevelDomain;
		}

		public static bool DoesUrlStartWithHttpOrHttps(string url)
		{
			if (string.IsNullOrEmpty(url))
				return false;

			Match matchHttpOrHttps = RegexStartWithHttpOrHttps.Match(url);

			return (matchHttpOrHttps.Success);
		}

		public static bool DoesUrlStartWithHttp(string url)
		{
			if (string.IsNullOrEmpty(url))
				return false;

			return RegexStartWithHttp.Match(url).Success;
		}

		public static string VerifyUrlBeginsWithHttpOrHttps(string url)
		{
			string httpUrl = url ?? string.Empty;

			if (!string.IsNullOrEmpty(httpUrl) && !UrlUtility.DoesUrlStartWithHttpOrHttps(httpUrl))
			{
				httpUrl = UrlUtility.ReplaceScheme(httpUrl);
			}

			return httpUrl;
		}

		public static string VerifyUrlBeginsWithHttp(this string url)
		{
			string httpUrl = url ?? string.Empty;

			if (!string.IsNullOrEmpty(httpUrl) && !UrlUtility.DoesUrlStartWithHttp(httpUrl))
			{
				httpUrl = UrlUtility.ReplaceScheme(httpUrl);
			}

			return httpUrl;
		}

		public static string SwitchUrlScheme(string url, string otherScheme)
		{
			string switchedUrl = url;

			if (!string.IsNullOrEmpty(switchedUrl))
			{
				int sIndex = switchedUrl.IndexOf(UrlUtility.SchemeColonSlashes);
				if (0 < sIndex)
					switchedUrl = string.Format(CultureInfo.InvariantCulture, "{0}{1}", otherScheme, switchedUrl.Substring(sIndex));
			}

			return switchedUrl;
		}

		public static string GetAuthorityFromUrl(string url)
		{
			string authority = null;

			if (!string.IsNullOrEmpty(url) && UriTryCreate(url, UriKind.Absolute, out Uri uri))
			{
				authority = uri.Authority;
			}

			return authority;
		}

		public static string GetAuthorityFromUrlWithoutProtocol(string url)
		{
			return UrlUtility.GetAuthorityFromUrl(UrlUtility.SchemeHttp + url);
		}

		public static string GetSchemeAuthorityFromUrl(string url)
		{
			string schemeAuthority = null;

			if (!string.IsNullOrEmpty(url) && UriTryCreate(url, UriKind.Absolute, out Uri uri))
			{
				schemeAuthority = string.Format(CultureInfo.InvariantCulture, "{0}://{1}", uri.Scheme, uri.Authority);
			}

			return schemeAuthority;
		}

		public static string GetAuthorityPathAndQueryFromUrl(string url)
		{
			string authorityPathAndQuery = null;

			if (!string.IsNullOrEmpty(url))
			{
				int nDSlashesPos = url.IndexOf(@"//", StringComparison.Ordinal);

				if (0 <= nDSlashesPos)
					authorityPathAndQuery = url.Substring(nDSlashesPos + 2);
			}

			return authorityPathAndQuery;
		}

		public static string FilterNamedAnchor(string urlPart)
		{
			string filteredUrlPart = urlPart;

			if (!string.IsNullOrEmpty(filteredUrlPart))
			{
				int nDelimeterPos = filteredUrlPart.IndexOf('#');

				if (0 <= nDelimeterPos)
					filteredUrlPart = filteredUrlPart.Substring(0, nDelimeterPos);
			}

			return filteredUrlPart;
		}

		public static string GetHostFromUrl(string url)
		{
			string host = null;

			if (!string.IsNullOrEmpty(url) && UriTryCreate(url, UriKind.Absolute, out Uri uri))
			{
				host = uri.Host;
			}

			return host;
		}

		public static string GetPathAndQueryFromUrl(this string url)
		{
			string pathAndQuery = null;

			if (!string.IsNullOrEmpty(url))
			{
				int nDSlashesPos = url.IndexOf(@"//", StringComparison.Ordinal);

				if (0 <= nDSlashesPos)
				{
					int sIndex = url.IndexOfAny(UrlUtility.StartOfUrlPathCharacters, nDSlashesPos + 2);
					if (0 < sIndex)
						pathAndQuery = url.Substring(sIndex);
					else
						pathAndQuery = "/";
				}
			}

			return pathAndQuery;
		}

		public static string GetPathFromUrl(string url)
		{
			string path = UrlUtility.GetPathAndQueryFromUrl(url);

			if (!string.IsNullOrEmpty(path))
			{
				int sIndex = path.IndexOfAny(UrlUtility.EndOfUrlPathCharacters);

				if (0 <= sIndex)
					path = path.Substring(0, sIndex);
			}

			return path;
		}

		public static int GetPortFromUrl(string url)
		{
			int port = 0;

			if (!string.IsNullOrEmpty(url) && UriTryCreate(url, UriKind.Absolute, out Uri uri))
			{
				port = uri.Port;
			}

			return port;
		}

		public static string GetQueryFromUrl(string url)
		{
			string query = UrlUtility.GetPathAndQueryFromUrl(url);
			if (!string.IsNullOrEmpty(query))
			{
				int sIndex = query.IndexOfAny(UrlUtility.EndOfUrlPathCharacters);

				if ((0 <= sIndex) && (query[sIndex] == '?'))
					query = query.Substring(sIndex);
				else
					query = string.Empty;
			}

			return query;
		}

		/// <summary>
		/// Returns the text before the first "://", or null when it is missing or sits at index 0.
		/// </summary>
		public static string GetSchemeFromUrl(this string url)
		{
			string scheme = null;

			if (!string.IsNullOrEmpty(url))
			{
				int schemeDelimPos = url.IndexOf(UrlUtility.SchemeColonSlashes, StringComparison.Ordinal);

				if (0 < schemeDelimPos)
					scheme = url.Substring(0, schemeDelimPos);
			}

			return scheme;
		}

		/// <summary>
		/// Splits the path into segments that keep their trailing slash, led by "/": "/a/b/c" gives
		/// "/", "a/", "b/", "c". Returns null when the path is empty or does not start with '/'.
		/// </summary>
		public static string[] GetSegmentsFromUrl(string url)
		{
			List<string> segmentList = null;
			string path = UrlUtility.GetPathFromUrl(url);
			if (!string.IsNullOrEmpty(path))
			{
				int sIndex = path.IndexOf('/');
				if (sIndex == 0)
				{
					segmentList = new List<string>();
					segmentList.Add("/");
					int nPos = 1;
					int nPathLength = path.Length;

					while (nPos < nPathLength)
					{
						sIndex = path.IndexOf('/', nPos);

						if (nPos <= sIndex)
						{
							segmentList.Add(path.Substring(nPos, sIndex - nPos + 1));
							nPos = sIndex + 1;
						}
						else
						{
							segmentList.Add(path.Substring(nPos));
							break;
						}
					}
				}
			}
			return segmentList?.ToArray();
		}

		#endregion

		#endregion

		#region Private

		private static bool AreUrlsEqual(string url1, string url2, int iteration, StringComparison comparison)
		{
			// Return if same or one is null
			if (url1 == null || url2 == null)
				return String.Equals(url1, url2, comparison);

			// Compare urls and add trailing slash to one if query string exists
			bool bSuccess = url1.Equals(url2, comparison);

			if (!bSuccess)
			{
				int nUrlLen1 = url1.Length;
				int nUrlLen2 = url2.Length;
				int sIndex = 0;

				if ((nUrlLen1 == (nUrlLen2 - 1)) || (nUrlLen2 == (nUrlLen1 - 1)))
				{
					if (nUrlLen1 < nUrlLen2)
					{
						sIndex = url2.IndexOf(url1, comparison);
						bSuccess = (sIndex == 0) && url2[nUrlLen2 - 1].Equals('/');
						if (!bSuccess && (-1 == ((SchemeHttps.Length <= nUrlLen1) ? url1.IndexOf('/', SchemeHttps.Length) : -1)))
						{
							sIndex = url1.IndexOf('?');
							bSuccess = (0 < sIndex) && string.Equals(string.Format(CultureInfo.InvariantCulture, "{0}/{1}", url1.Substring(0, sIndex), url1.Substring(sIndex)), url2, comparison);
						}
					}
					else
					{
						sIndex = url1.IndexOf(url2, comparison);
						bSuccess = (sIndex == 0) && url1[nUrlLen1 - 1].Equals('/');
						if (!bSuccess && (-1 == ((SchemeHttps.Length <= nUrlLen2) ? url2.IndexOf('/', SchemeHttps.Length) : -1)))
						{
							sIndex = url2.IndexOf('?');
							bSuccess = (0 < sIndex) && string.Equals(string.Format(CultureInfo.InvariantCulture, "{0}/{1}", url2.Substring(0, sIndex), url2.Substring(sIndex)), url1, comparison);
						}
					}
				}

				if (!bSuccess && (iteration < UrlUtility.MaxUrlDecodeRecursions))
				{
					Match matchUrlEncoded1 = RegexUrlEncoded.Match(url1);
					Match matchUrlEncoded2 = RegexUrlEncoded.Match(url2);

					if (matchUrlEncoded1.Success || matchUrlEncoded2.Success)
					{
						bSuccess = UrlUtility.AreUrlsEqual(
							matchUrlEncoded1.Success ? HttpUtility.UrlDecode(url1) : url1,
							matchUrlEncoded2.Success ? HttpUtility.UrlDecode(url2) : url2,
							++iteration, comparison);
					}
				}
			}

			return bSuccess;
		}

		private static void ApplyUrl(string url, string urlParent, ref string urlParentPath, string htmlElementType,
			IDictionary<string, string> dictionaryAttributes, UriKind uriKind, string htmlElementAttributes, HandleParsedUriDelegate delHandleParsedUri)
		{
			// Entities such as "&amp;" in the attribute value are decoded before the value is
			// parsed.
			url = HttpUtility.HtmlDecode(url);
			// The value must parse under uriKind, which is Absolute when the document had no
			// usable parent. Relative values are then dropped, and a base element does not change
			// this.
			if (SafeTryCreate(url, uriKind, out Uri uri))
			{
				dictionaryAttributes.Clear();
				Match matchHtmlAttribute;
				string htmlElementAttribute;
				string htmlElementAttributeValue;
				string htmlElementAttributesCopy;

				// Each pass peels one name=value or bare name off the front. Names are lowercased
				// and the first occurrence of a name wins. An unparsable token ends the loop but
				// keeps what was already read.
				while (0 < htmlElementAttributes.Length)
				{
					matchHtmlAttribute = RegexHtmlElementAttribute.Match(htmlElementAttributes);
					if (matchHtmlAttribute.Success)
					{
						htmlElementAttribute = matchHtmlAttribute.Groups[1].ToString().ToLowerInvariant();
						htmlElementAttributeValue = UrlUtility.ParseUrlQuotes(matchHtmlAttribute.Groups[2].ToString());
						htmlElementAttributes = matchHtmlAttribute.Groups[3].ToString().Trim();
						if (!dictionaryAttributes.TryGetValue(htmlElementAttribute, out htmlElementAttributesCopy))
							dictionaryAttributes.Add(htmlElementAttribute, htmlElementAttributeValue);
					}
					else
					{
						matchHtmlAttribute = RegexHtmlElementAttributeWithoutValue.Match(htmlElementAttributes);
						if (matchHtmlAttribute.Success)
						{
							htmlElementAttribute = matchHtmlAttribute.Groups[1].ToString().ToLowerInvariant();
							htmlElementAttributeValue = null;
							htmlElementAttributes = matchHtmlAttribute.Groups[2].ToString().Trim();
							if (!dictionaryAttributes.TryGetValue(htmlElementAttribute, out htmlElementAttributesCopy))
								dictionaryAttributes.Add(htmlElementAttribute, htmlElementAttributeValue);
						}
						else
						{
							// Don't apply src on invalid attributes
							break;
						}
					}
				}
				
				// A link is reported only when its rel value ends with "icon" (so "shortcut icon"
				// qualifies) or equals "stylesheet", ignoring case. Links without rel, or with any
				// other value, are dropped.
				if (htmlElementType.Equals(HtmlElementTypeLink, StringComparison.OrdinalIgnoreCase))
				{
					if (dictionaryAttributes.TryGetValue(HtmlElementTypeLinkAttributeRel, out htmlElementAttributesCopy))
					{
						var nPos = htmlElementAttributesCopy.LastIndexOf(HtmlElementTypeLinkAttributeRelIcon, StringComparison.OrdinalIgnoreCase);

						if ((-1 == nPos || ((nPos + HtmlElementTypeLinkAttributeRelIcon.Length) != htmlElementAttributesCopy.Length)) &&
							!htmlElementAttributesCopy.Equals(HtmlElementTypeLinkAttributeRelStylesheet, StringComparison.OrdinalIgnoreCase))
						{
							// HTML link
							uri = null;
						}
					}
					else
					{
						// HTML link
						uri = null;
					}
				}
				else if (htmlElementType.Equals(HtmlElementTypeBase, StringComparison.OrdinalIgnoreCase))
				{
					// A base element is never reported. It replaces urlParentPath, a ref into the
					// scanner, so every later relative URL in the document resolves against it. A
					// relative base is first resolved against the current parent path.
					if (uri.IsAbsoluteUri)
					{
						urlParentPath = UrlUtility.GetUrlParentPath(uri);
					}
					else
					{
						url = UrlUtility.ConvertRelativeToAbsoluteUrl(urlParentPath, uri.ToString());
						if (UriTryCreate(url, UriKind.Absolute, out uri))
							urlParentPath = UrlUtility.GetUrlParentPath(uri);
					}

					uri = null;
				}

				if (uri != null)
				{
					// Relative values are joined to the current parent path and must then parse as
					// absolute.
					if (!uri.IsAbsoluteUri)
					{
						var strURI = uri.ToString();
						// Relative to url parent
						url = UrlUtility.ConvertRelativeToAbsoluteUrl(urlParentPath, strURI);
						if (!UriTryCreate(url, UriKind.Absolute, out uri))
							uri = null;
					}

					if ((uri != null) && (delHandleParsedUri != null) && !RegexAbout.Match(uri.ToString()).Success && UrlUtility.DoesUrlStartWithHttpOrHttps(url))
					{
						delHandleParsedUri.Invoke(url, uri, htmlElementType, dictionaryAttributes, urlParent);
					}
				}
			}
		}

		/// <summary>
		/// CGI-unsafe characters are a single space character (ASCII 32) and all characters outside the ASCII character set (those 
		/// with a decimal value above 122). In addition, the following CGI-unsafe characters must always be encoded within a URL:
		/// 
		/// <![CDATA[
		/// < Less Than (ASCII 60)	> Greater Than (ASCII 62)	" Double Quote (ASCII 34)	# Number Sign (ASCII 35)
		/// % Percent (ASCII 37)	{ Left Curly Brace (ASCII 123)	} Right Curly Brace (ASCII 125)	| Pipe (ASCII 124)
		/// 
		///  \ Backslash (ASCII 92)	^ Caret (ASCII 94)	~ Tilde (ASCII 126)	[ Left Square Bracket (ASCII 91)
		/// 
		/// ] Right Square Bracket (ASCII 93)	` Grave Accent (ASCII 96)	? Question Mark (ASCII 63)	: Colon (ASCII 58)
		/// 
		/// @ At Sign (ASCII 64)	= Equals Sign (ASCII 61)	& Ampersand (ASCII 38)
		/// ]]>
		/// 
		/// If you review the above list you’ll see some characters used by browsers (ie: < ,> ,”) and others used by HTTP (i.e., 
		/// % = &). In particular, note that the percent sign (%) must always be encoded as %25 in addition to the characters 
		/// illegal within the CGI environment (such as a space, which is always illegal).
		/// </summary>
		/// <example>
		/// Every occurance of "%" in the source of a web page link should parse into "%25"; Every syntax occurance of "?" 
		/// should parse into "%3F"; Sometimes pruning down the url with the use of HttpServerUtility.UrlDecode(url) may reduce 
		/// the presence of "%25" or "%3F".
		/// </example>
		/// <param name="url">the input url</param>
		/// <returns>the encoded url</returns>
		public static string CgiQueryEncode(string url)
		{
			// Only the text after the first '?' is changed. Each '&'-part with exactly one '='
			// gets its value URL-encoded, unless decoding the part would change it, which marks it
			// as already encoded. Other parts are copied as is. "?q=a b&r=x%20y" becomes
			// "?q=a+b&r=x%20y". A '#' fragment in the last value is encoded along with it.
			int nIndex = url.IndexOf("?");

			if (nIndex == -1)
				return url;

			string urlLeft = url.Substring(0, nIndex);
			string urlRight = url.Substring(nIndex + 1);

			if (urlRight.Length == 0)
				return url;

			string[] urlRightParts = urlRight.Split('&');
			StringBuilder sb = new StringBuilder();
			sb.Append(urlLeft);
			sb.Append("?");

			string sAmp = string.Empty;
			foreach (string urlRightPart in urlRightParts)
			{
				string[] urlRightPartAssignments = urlRightPart.Split('=');
				string sPart;

				if (urlRightPartAssignments.Length != 2)
					sPart = urlRightPart;
				else
				{
					string sDecoded = HttpUtility.UrlDecode(urlRightPart, Encoding.UTF8);
					if (urlRightPart.Equals(sDecoded, StringComparison.InvariantCulture))
						sPart = string.Format(CultureInfo.InvariantCulture, "{0}={1}", urlRightPartAssignments[0], HttpUtility.UrlEncode(urlRightPartAssignments[1], Encoding.UTF8));
					else
						sPart = urlRightPart;
				}

				sb.Append(sAmp);
				sb.Append(sPart);
				sAmp = "&";
			}

			return sb.ToString();
		}

		public static string ReplaceScheme(string url, string schemeOverride = null)
		{
			if (string.IsNullOrEmpty(url))
			{
				return url;
			}

			var matchingUrlScheme = RegexStartWithScheme.Match(url);
			var urlWithoutScheme = matchingUrlScheme.Success ? url.Substring(matchingUrlScheme.Groups[1].Length).Trim() : url;
			return (schemeOverride ?? UrlUtility.SchemeHttp) + urlWithoutScheme;
		}

		#endregion

		#region Data members
		/// <summary>
		/// Delimiters that end a path, used by GetPathFromUrl and GetQueryFromUrl.
		/// </summary>
		private static readonly char[] EndOfUrlPathCharacters = { '?', '#' };
		public static readonly char[] StartOfUrlPathCharacters = { '/', '?', '#' };
		/// <summary>
		/// The element regexes share one shape: group 1 the element name, group 2 the attributes
		/// before the URL attribute, group 3 its value, group 4 the rest. No boundary follows the
		/// name, so "thead ... background=x" also matches, as "th".
		/// </summary>
		private static readonly Regex RegexHtmlElementBackground = new Regex(@"^(t[dh])(.*?)\sbackground\s*=" + UrlPatternAndMore, RegexOptions.IgnoreCase | RegexOptions.Compiled);
		private static readonly Regex RegexHtmlElementCodebase = new Regex(@"^(applet|object)(.*?)\scodebase\s*=" + UrlPatternAndMore, RegexOptions.IgnoreCase | RegexOptions.Compiled);
		private static readonly Regex RegexHtmlElementHref = new Regex(@"^(link|base)(.*?)\shref\s*=" + UrlPatternAndMore, RegexOptions.IgnoreCase | RegexOptions.Compiled);

		/// <summary>
		/// Matches on a prefix of the tag name. Group 1 names the scope kind that the closing tag
		/// must repeat.
		/// </summary>
		private static readonly Regex RegexHtmlElementScriptOrFrameStart = new Regex(@"^((?:no)?script|i?frame)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		private static readonly Regex RegexHtmlElementScriptOrFrameEnd = new Regex(@"^/\s*((?:no)?script|i?frame)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		private static readonly Regex RegexHtmlElementSrc = new Regex(@"^(applet|embed|i?frame|img|input|script|xml)(.*?)\ssrc\s*=" + UrlPatternAndMore, RegexOptions.IgnoreCase | RegexOptions.Compiled);
		private static readonly Regex RegexHtmlElementStyle = new Regex(@"^(style)(.*?)\stype\s*=" + UrlPatternAndMore, RegexOptions.IgnoreCase | RegexOptions.Compiled);
		private static readonly Regex RegexHtmlElementAttribute = new Regex(@"^(\w+)\s*=" + UrlPatternAndMore, RegexOptions.IgnoreCase | RegexOptions.Compiled);
		private static readonly Regex RegexHtmlElementAttributeWithoutValue = new Regex(@"^(\w+)\s*(.*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		/// <summary>
		/// Captures lazily up to the first closing object tag. '.' does not cross newlines, which
		/// is why CR and LF are replaced before this runs.
		/// </summary>
		private static readonly Regex RegexHtmlElementObjectEnd = new Regex(@"(.*?)<\s*/\s*object\s*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		private static readonly Regex RegexHtmlElementObjectParam = new Regex(@"^\s*(param)(.*?)\svalue\s*=" + UrlPatternAndMore, RegexOptions.IgnoreCase | RegexOptions.Compiled);
		/// <summary>
		/// Order matters, since the scanner uses only the first regex that matches a tag.
		/// </summary>
		private static readonly Regex[] RegexChecks = { RegexHtmlElementSrc, RegexHtmlElementCodebase, RegexHtmlElementHref, RegexHtmlElementStyle, RegexHtmlElementBackground };
		private static readonly Regex RegexHtmlElementStyleContentImport = new Regex(@"^\s*\@import(?:\s+url\s*\()?" + UrlPattern + @"\)?\s*;", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		private static readonly Regex RegexHtmlElementObjectParamNameMovie = new Regex(@"\s*name\s*=\s*[""']?movie[""']?\s*", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		private static readonly Regex RegexHtmlElementLinkRelIcon = new Regex(@"rel\s*=\s*['""]?(?:shortcut)?\s*icon\s*['""]?", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		/// <summary>
		/// Case-sensitive, with or without an http or https prefix.
		/// </summary>
		private static readonly Regex RegexAbout = new Regex(@"^(?:https?://)?about:", RegexOptions.Compiled);
		private static readonly Regex RegexReplaceWhitespace = new Regex(@"[\r\n]", RegexOptions.Compiled);
		/// <summary>
		/// Any %XX escape or '+' makes a string count as URL-encoded for UrlEncodeData and
		/// AreUrlsEqual.
		/// </summary>
		private static readonly Regex RegexUrlEncoded = new Regex(@"(?:%[0-9A-Fa-f]{2}|\+)", RegexOptions.Compiled);
		/// <summary>
		/// The key is everything up to the first '=', without leading whitespace; the value is the
		/// rest.
		/// </summary>
		private static readonly Regex RegexCgiKeyValuePair = new Regex(@"^\s*([^=]+)=(.*)$", RegexOptions.Compiled);
		private static readonly Regex RegexHostWithPort = new Regex(@"^\s*(\S+):(\d{2,5})\s*$", RegexOptions.Compiled);
		private static readonly Regex RegexStartWithHttp = new Regex(@"^" + SchemeHttp, RegexOptions.IgnoreCase | RegexOptions.Compiled);
		private static readonly Regex RegexStartWithHttpOrHttps = new Regex(@"^https?://", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		/// <summary>
		/// Matches a scheme of letters with its colon and "//", or a bare "//"; schemes containing
		/// digits or '+' are not matched.
		/// </summary>
		private static readonly Regex RegexStartWithScheme = new Regex(@"^((?:[a-z]+:)?//)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		#endregion

		#region Delegates

		public delegate void HandleParsedUriDelegate(
			string url,
			Uri uri,
			string htmlElementType,
			IDictionary<string, string> dictionaryAttributes,
			string urlParent);

		#endregion
	}

}
