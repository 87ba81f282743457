/*
 * Models one fetched HTTP resource built from a synthetic waterfall metric. The constructor copies
 * URL, body, status and timings, then hands the raw request and response header blocks to
 * SetHeaders. SetHeaders splits each block into a lowercase-keyed dictionary and records the
 * response HTTP version. The header lookups, cookie, type and length members all read that state.
 * Resource type, image type and domain are derived on first read and then cached, so they reflect
 * the state at that moment. Redirection links form a two-way chain that Final, RedirectionFinal
 * and RedirectionParentTop walk. PageSpeedImage carries optional pixel dimensions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed
{
	/// <summary>
	/// The parameterless constructor leaves both dimensions unset, so Height and Width read 0 and
	/// IsValid is false.
	/// </summary>
	public class PageSpeedImage
	{
		#region F I E L D        Section

		private int? _height;
		private int? _width;

		#endregion

		#region P R O P E R T Y        Section

		public int Height
		{
			get { return (null != _height ? _height.Value : 0); }
		}

		public bool IsLikelyTrackingPixel
		{
			// True when both sides are at most 1 pixel: 1x1 and 0x0 are true, 1x2 is false; an
			// image with no size also reads true, so check IsValid where that matters.
			get { return 1 >= Height && !(1 < Width); }
		}

		public bool IsValid
		{
			get { return null != _height && null != _width; }
		}

		public int Width
		{
			get { return (null != _width ? _width.Value : 0); }
		}

		#endregion

		#region C O N S T R U C T O R        Section

		public PageSpeedImage()
		{
		}

		public PageSpeedImage(Size imageSize)
		{
			_height = imageSize.Height;
			_width = imageSize.Width;
		}

		#endregion
	}

	public class PageSpeedResource
	{
		#region M E T H O D        Section

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1024")]	// I'll use function here
		public string GetCookies()
		{
			// Prefers the request's Cookie header and falls back to the response's Set-Cookie; an
			// empty string when neither exists.
			string name = GetRequestHeader("cookie");
			if (string.IsNullOrEmpty(name))
			{
				name = GetResponseHeader("set-cookie");
			}
			return name;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1308")]
		public string GetRequestHeader(string name)
		{
			string value = null;
			// The name is lowercased to match the keys stored by AddRequestHeader; a null name or
			// a missing header yields an empty string.
			if (name == null || !_dictionaryRequestHeaders.TryGetValue(name.ToLowerInvariant(), out value))
			{
				value = string.Empty;
			}
			return value;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1308")]
		public string GetResponseHeader(string name)
		{
			string value = null;
			// Same lookup as GetRequestHeader, against the response dictionary.
			if (name == null || !_dictionaryResponseHeaders.TryGetValue(name.ToLowerInvariant(), out value))
			{
				value = string.Empty;
			}
			return value;
		}

		public void SetRequestHeaders(string headers)
		{
			SetHeaders(headers, true);
		}

		public void SetResponseHeaders(string headers)
		{
			SetHeaders(headers, false);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1308")]
		public void AddRequestHeader(string name, string value)
		{
			// Empty or whitespace-only values are dropped, so a line like "X-Foo:" leaves no
			// entry; name must be non-null because it is lowercased.
			if (string.IsNullOrEmpty(value))
			{
				return;
			}
			value = value.Trim();
			if (0 == value.Length)
			{
				return;
			}
			string name2 = name.ToLowerInvariant();
			string valueExisting;
			if (!_dictionaryRequestHeaders.TryGetValue(name2, out valueExisting))
			{
				_dictionaryRequestHeaders.Add(name2, value);
			}
			else
			{
				// A repeated name is merged into one comma-joined value: "a" then "b" stores
				// "a,b".
				_dictionaryRequestHeaders[name2] = string.Format(CultureInfo.InvariantCulture, "{0},{1}", valueExisting, value);
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1308")]
		public void AddResponseHeader(string name, string value)
		{
			// Mirrors AddRequestHeader for the response dictionary, including comma-merging of
			// repeated names.
			if (string.IsNullOrEmpty(value))
			{
				return;
			}
			value = value.Trim();
			if (0 == value.Length)
			{
				return;
			}
			string name2 = name.ToLowerInvariant();
			string valueExisting;
			if (!_dictionaryResponseHeaders.TryGetValue(name2, out valueExisting))
			{
				_dictionaryResponseHeaders.Add(name2, value);
			}
			else
			{
				_dictionaryResponseHeaders[name2] = string.Format(CultureInfo.InvariantCulture, "{0},{1}", valueExisting, value);
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1024")]	// I'll use function here
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1308")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1309")]
		public PageSpeedResourceType GetResourceType()
		{
			// Unknown means not yet computed; once stored, later changes to status or headers are
			// not reflected, so call this after both are set.
			if (PageSpeedResourceType.Unknown != _resourceType)
			{
				return _resourceType;
			}

			bool readHeaders = false;
			PageSpeedResourceType type = PageSpeedResourceType.Other;
			// Redirect codes decide the type without reading headers; only 200, 203, 206 and 304
			// consult the content type; any other code, including the initial -1, stays Other.
			switch (_statusCode)
			{
				case 301:
				case 302:
				case 303:
				case 307:
					type = PageSpeedResourceType.Redirect;
					break;
				case 200:
				case 203:
				case 206:
				case 304:
					readHeaders = true;
					break;
			}

			if (readHeaders)
			{
				// Lowercased with parameters dropped: "Text/HTML; charset=UTF-8" becomes
				// "text/html" and maps to Html.
				string mimeType = GetResponseHeader("content-type").ToLowerInvariant();
				int indexSemiColon = mimeType.IndexOf(';');
				if (0 < indexSemiColon)
				{
					mimeType = mimeType.Substring(0, indexSemiColon);
				}

				if (0 == mimeType.IndexOf("text/", StringComparison.OrdinalIgnoreCase))
				{
					// Explicitly enumerate html and css here.
					if (string.Equals(mimeType, "text/html") || string.Equals(mimeType, "text/html-sandboxed"))
					{
						type = PageSpeedResourceType.Html;
					}
					else if (string.Equals(mimeType, "text/css"))
					{
						type = PageSpeedResourceType.Css;
					}
					else if (-1 != mimeType.IndexOf("javascript", StringComparison.InvariantCulture) ||
						-1 != mimeType.IndexOf("json", StringComparison.InvariantCulture) ||
						-1 != mimeType.IndexOf("ecmascript", StringComparison.InvariantCulture) ||
						string.Equals(mimeType, "text/livescript", StringComparison.InvariantCulture) ||
						string.Equals(mimeType, "text/js", StringComparison.InvariantCulture) ||
						string.Equals(mimeType, "text/jscript", StringComparison.InvariantCulture) ||
						string.Equals(mimeType, "text/x-js", StringComparison.InvariantCulture))
					{
						type =  PageSpeedResourceType.JavaScript;
					}
					else
					{
						type = PageSpeedResourceType.Text;
					}
				}
				else if (0 == mimeType.IndexOf("image/", StringComparison.InvariantCulture))
				{
					type = PageSpeedResourceType.Image;
				}
				else if (0 == mimeType.IndexOf("application/", StringComparison.InvariantCulture))
				{
					if (-1 != mimeType.IndexOf("javascript", StringComparison.InvariantCulture) ||
						-1 != mimeType.IndexOf("json", StringComparison.InvariantCulture) ||
						-1 != mimeType.IndexOf("ecmascript", StringComparison.InvariantCulture) ||
						string.Equals(mimeType, "application/livescript", StringComparison.InvariantCulture) ||
						string.Equals(mimeType, "application/js", StringComparison.InvariantCulture) ||
						string.Equals(mimeType, "application/jscript", StringComparison.InvariantCulture) ||
						string.Equals(mimeType, "application/x-js", StringComparison.InvariantCulture))
					{
						type = PageSpeedResourceType.JavaScript;
					}
					else if (string.Equals(mimeType, "application/xhtml+xml", StringComparison.InvariantCulture))
					{
						type = PageSpeedResourceType.Html;
					}
					else if (string.Equals(mimeType, "application/xml", StringComparison.InvariantCulture))
					{
						type = PageSpeedResourceType.Text;
					}
					else if (string.Equals(mimeType, "application/x-shockwave-flash", StringComparison.InvariantCulture))
					{
						type = PageSpeedResourceType.Flash;
					}
				}
			}
			// Stored so later calls return without re-parsing.
			_resourceType = type;

			return type;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1024")]	// I'll use function here
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1308")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1309")]
		public PageSpeedImageType GetImageType()
		{
			// Cached the same way as GetResourceType; resources that are not Image get Other.
			if (PageSpeedImageType.Unknown != _imageType)
			{
				return _imageType;
			}

			PageSpeedImageType type = PageSpeedImageType.Other;
			if (PageSpeedResourceType.Image == GetResourceType())
			{
				string imageType = GetResponseHeader("content-type").ToLowerInvariant();
				if (string.IsNullOrEmpty(imageType))
				{
					if (null != _uri)
					{
						string path = _uri.AbsolutePath;
						int index = path.LastIndexOf('.');
						// Extension after the last dot, lowercased: "/img/logo.PNG" gives "png"; a
						// path with no dot gives null and leaves Other.
						string extension = 0 < index ? path.Substring(index+1).ToLowerInvariant() : null;
						switch (extension)
						{
							case "png":
								type = PageSpeedImageType.Png;
								break;
							case "gif":
								type = PageSpeedImageType.Gif;
								break;
							case "jpg":
							case "jpeg":
								type = PageSpeedImageType.Jpeg;
								break;
							case "svg":
								type = PageSpeedImageType.Svg;
								break;
						}
					}
				}
				else
				{
					// Parameters after a semicolon are dropped before the exact matches;
					// image/webp and other unlisted subtypes stay Other.
					int indexSemiColon = imageType.IndexOf(';');
					if (0 < indexSemiColon)
					{
						imageType = imageType.Substring(0, indexSemiColon);
					}
					if (string.Equals(imageType, "image/png", StringComparison.InvariantCulture))
					{
						type = PageSpeedImageType.Png;
					}
					else if (string.Equals(imageType, "image/gif", StringComparison.InvariantCulture))
					{
						type = PageSpeedImageType.Gif;
					}
					else if (string.Equals(imageType, "image/jpg", StringComparison.InvariantCulture) ||
						string.Equals(imageType, "image/jpeg", StringComparison.InvariantCulture))
					{
						type = PageSpeedImageType.Jpeg;
					}
					else if (string.Equals(imageType, "image/svg+xml", StringComparison.InvariantCulture))
					{
						type = PageSpeedImageType.Svg;
					}
				}
			}
			_imageType = type;

			return type;
		}

		/// <summary>
		/// Replaces the raw text, whose length the HeadersLength properties report, and rebuilds
		/// the matching dictionary from scratch.
		/// </summary>
		private void SetHeaders(string headers, bool isRequestHeaders)
		{
			if (isRequestHeaders)
			{
				_requestHeaders = headers;
				_dictionaryRequestHeaders.Clear();
			}
			else
			{
				_responseHeaders = headers;
				_dictionaryResponseHeaders.Clear();
			}
			if (string.IsNullOrEmpty(headers))
			{
				return;
			}

			// Split on LF only; the Trim below removes a trailing CR, so CRLF and LF blocks parse
			// alike.
			string[] lines = headers.Split(new char[] { '\n' });
			{
				int countLines = lines.Length;
				for (int indexLine = 0; indexLine < countLines; indexLine++)
				{
					string line = lines[indexLine].Trim();
					int index = line.IndexOf(':');
					// Lines with no colon, or starting with one, are not headers. For responses,
					// the first such line that matches the status-line pattern sets
					// ResponseHttpProtocol. Nothing here resets it, so a later call keeps the
					// first value.
					if (0 >= index)	// do not allow name to be empty
					{
						if (!isRequestHeaders && null == _responseHttpProtocol)
						{
							Match m = RegexHttpProtocol.Match(line);
							if (m.Success)
							{
								_responseHttpProtocol = m.Groups[1].ToString();
							}
						}
					}
					else
					{
						// Only the first colon splits, so "Host: h:8080" gives name "Host" and
						// value "h:8080"; a line ending in the colon gives an empty value that the
						// Add methods then drop.
						string name = line.Substring(0, index).Trim();
						string value;
						if (index < line.Length - 1)
						{
							value = line.Substring(index + 1).Trim();
						}
						else
						{
							value = string.Empty;
						}
						if (isRequestHeaders)
						{
							AddRequestHeader(name, value);
						}
						else
						{
							AddResponseHeader(name, value);
						}
					}
				}
			}
		}

		#endregion

		#region F I E L D        Section

		/// <summary>
		/// Keys are lowercase header names; values are trimmed, and repeats are comma-joined.
		/// </summary>
		private Dictionary<string, string> _dictionaryRequestHeaders = new Dictionary<string, string>();
		private Dictionary<string, string> _dictionaryResponseHeaders = new Dictionary<string, string>();

		private string _domain;

		/// <summary>
		/// Unknown marks the GetImageType cache as empty; _resourceType below works the same way
		/// for GetResourceType.
		/// </summary>
		private PageSpeedImageType _imageType = PageSpeedImageType.Unknown;

		private string _requestHeaders;
		private string _requestUrl;

		private string _responseBodyString;
		private string _responseHeaders;
		private string _responseHttpProtocol;
		/// <summary>
		/// Backs ResponseHeadersLength when no raw response headers are stored; the constructor
		/// fills it with the metric's byte count when the body had to be rebuilt.
		/// </summary>
		private int _responseBodyLength;

		private PageSpeedResource _redirection;
		private PageSpeedResource _redirectionParent;
		private PageSpeedResourceType _resourceType = PageSpeedResourceType.Unknown;

		/// <summary>
		/// -1 until a status is assigned; GetResourceType treats it as Other.
		/// </summary>
		private int _statusCode = -1;

		private byte[] _requestBody;
		private byte[] _responseBody;

		private int _startTimeMSec;
		private int _firstByteMSec;

		private PageSpeedImage _image;

		private SyntheticNodeWaterfallMetric _metric;

		private Uri _uri;

		/// <summary>
		/// Waterfall position; 0 marks the primary resource for IsPrimary, and ResourceIndex reads
		/// and writes this same field.
		/// </summary>
		private ushort _testWaterfallItemIndex;

		#endregion

		#region P R O P E R T Y        Section

		public PageSpeedImage Image
		{
			get { return _image; }
			set { _image = value; }
		}

		public IDictionary<string, string> DictionaryRequestHeaders
		{
			get { return _dictionaryRequestHeaders; }
		}

		public IDictionary<string, string> DictionaryResponseHeaders
		{
			get { return _dictionaryResponseHeaders; }
		}

		public string Domain
		{
			get
			{
				// Computed once from Host and cached; a null result is stored as empty so it is
				// not recomputed, and a later RequestUrl change does not refresh it.
				string domain = _domain;
				if (null == domain)
				{
					_domain = PageSpeedResourceUtility.GetDomainFromHost(Host) ?? string.Empty;
					domain = _domain;
				}
				return domain;
			}
		}

		public PageSpeedResource Final
		{
			// This resource when it does not redirect, otherwise the last one in its chain.
			get { return (null == _redirection ? this : RedirectionFinal); }
		}

		public string Host
		{
			get { return null != _uri ? _uri.Host : string.Empty; }
		}

		public bool IsPrimary
		{
			get { return 0 == _testWaterfallItemIndex; }
		}

		public ushort PageSpeedResourceIndex { get; set; }

		public string Protocol
		{
			get { return (null != _uri ? _uri.Scheme : string.Empty); }
		}

		public string QueryString
		{
			get { return (null != _uri ? _uri.Query : string.Empty); }
		}

		public PageSpeedResource Redirection
		{
			get { return _redirection; }
			set
			{
				// Keeps the back link in step: the new target's parent becomes this, and setting
				// null clears the old target's parent.
				PageSpeedResource original = _redirection;
				_redirection = value;
				if (null != _redirection)
				{
					_redirection._redirectionParent = this;
				}
				else if (null != original)
				{
					original._redirectionParent = null;
				}
			}
		}

		public PageSpeedResource RedirectionParent
		{
			get { return _redirectionParent; }
		}

		public PageSpeedResource RedirectionParentTop
		{
			get
			{
				// Walks parents to the first resource of the chain; returns null, not this, when
				// there is no parent; the links must not form a loop or the walk never ends.
				PageSpeedResource parent = _redirectionParent;
				PageSpeedResource top = null;
				while (null != parent)
				{
					top = parent;
					parent = parent._redirectionParent;
				}
				return top;
			}
		}

		public PageSpeedResource RedirectionFinal
		{
			get
			{
				// Follows Redirection links to the last resource; null when this one does not
				// redirect, which is why Final substitutes this.
				PageSpeedResource prevRedir = null;
				PageSpeedResource redir = _redirection;
				while (null != redir)
				{
					prevRedir = redir;
					redir = redir._redirection;
				}
				return prevRedir;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819")]	// just an array
		public byte[] RequestBody
		{
			get { return _requestBody; }
			set { _requestBody = value; }
		}

		public int RequestHeadersLength
		{
			get { return (null != _requestHeaders ? _requestHeaders.Length : 0); }
		}

		public int RequestBodyLength
		{
			get { return (null != _requestBody ? _requestBody.Length : 0); }
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1056")]	// not accepting
		public string RequestUrl
		{
			get { return _requestUrl; }
			set
			{
				_requestUrl = value;
				if (null != _requestUrl)
				{
					// TryCreate leaves _uri null for relative or malformed URLs, so Host, Protocol
					// and QueryString then return empty strings.
					Uri.TryCreate(_requestUrl, UriKind.Absolute, out _uri);
				}
				else
				{
					_uri = null;
				}
			}
		}

		public int RequestUrlLength
		{
			get { return (null != _requestUrl ? _requestUrl.Length : 0); }
		}

		public ushort TestWaterfallItemIndex
		{
			get { return _testWaterfallItemIndex; }
			set { _testWaterfallItemIndex = value; }
		}

		public ushort ResourceIndex    // obsolete
		{
			get { return _testWaterfallItemIndex; }
			set { _testWaterfallItemIndex = value; }
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819")]	// just an array
		public byte[] ResponseBody
		{
			get { return _responseBody; }
			set { _responseBody = value; }
		}

		public int ResponseHeadersLength
		{
			// Raw response header length when headers are stored; otherwise the value in
			// _responseBodyLength from the setter or the constructor.
			get { return (null != _responseHeaders ? _responseHeaders.Length : _responseBodyLength); }
			set { _responseBodyLength = value; }
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031")]
		public string ResponseBodyString
		{
			get
			{
				// Decoded from the body as UTF-8 once and cached; with no body or a failed decode,
				// an empty string is cached.
				string responseBodyString = _responseBodyString;
				if (null == responseBodyString)
				{
					if (null != _responseBody)
					{
						try
						{
							responseBodyString = Encoding.UTF8.GetString(_responseBody);
						}
						catch (Exception)
						{
						}
					}
					_responseBodyString = responseBodyString ?? string.Empty;
				}
				return responseBodyString;
			}
		}

		public int ResponseBodyLength
		{
			get { return (null != _responseBody ? _responseBody.Length : 0); }
		}

		public string ResponseHttpProtocol
		{
			get { return _responseHttpProtocol; }
		}

		public int StartTimeMSec
		{
			get { return _startTimeMSec; }
		}

		public int StatusCode
		{
			get { return _statusCode; }
			set { _statusCode = value; }
		}

		public int FirstByteMSec
		{
			get { return _firstByteMSec; }
		}

		public SyntheticNodeWaterfallMetric 	Metric
		{
			get { return _metric; }
		}

		#endregion

		#region C O N S T R U C T O R        Section

		public PageSpeedResource()
		{
		}

		public PageSpeedResource(SyntheticNodeWaterfallMetric metric)
		{
			// metric must be non-null. The body is the binary content when present. Otherwise
			// HTML-type content whose type does not end in "+xml" is tried as Base64. If that
			// fails or does not apply, the text content is UTF-8 encoded.
			_metric = metric;

			RequestUrl = metric.Name;
			_responseBody = metric.HttpResponseContentBinary;
			if (null == _responseBody)
			{
				if ((byte)AvailableTagType.Html == TagUtility.GetTagTypeFromContentType(metric.ContentType))
				{
					try
					{
						if (!metric.ContentType.EndsWith("+xml"))
						{
							_responseBody = Convert.FromBase64String(metric.HttpResponseContent);
						}
					}
					catch (Exception exc)
					{
						// A Base64 failure is only written to the console; the text fallback below
						// still runs.
						Console.WriteLine(exc.ToString());
					}
				}
				if (null == _responseBody)
				{
					if (!string.IsNullOrEmpty(metric.HttpResponseContent))
					{
						string content = metric.HttpResponseContent;
						_responseBody = Encoding.UTF8.GetBytes(content);
					}
					// Decompressed size wins when positive: 0 decompressed and 1500 raw gives
					// 1500.
					_responseBodyLength = 0 < metric.ContentBytesDecompressed ? metric.ContentBytesDecompressed : metric.ContentBytes;
				}
			}
			_requestBody = metric.PostData;
			_statusCode = metric.ReturnCode;
			_startTimeMSec = metric.StartTimeMSec;

			// Nothing earlier calls GetResourceType, so its cache is still empty and later sees
			// the final status and headers.
			SetRequestHeaders(metric.HttpRequestHeaders);
			SetResponseHeaders(metric.HttpResponseHeaders);

			_testWaterfallItemIndex = metric.WaterfallIndex;

			// Time to first byte as the sum of normalized connect, SSL, send and wait: 20+30+5+100
			// gives 155.
			_firstByteMSec = metric.ConnectTimeMSecNormalized + metric.SslTimeMSecNormalized + metric.SendTimeMSecNormalized + metric.WaitTimeMSecNormalized;
		}

		#endregion

		#region DATA        Section

		/// <summary>
		/// Captures a leading "HTTP/&lt;major&gt;.&lt;minor&gt;": "HTTP/1.1 200 OK" gives
		/// "HTTP/1.1", while "HTTP/2 200" has no dot and does not match.
		/// </summary>
		private static readonly Regex RegexHttpProtocol = new Regex(@"^(HTTP/\d+\.\d+)", RegexOptions.Compiled);

		#endregion
	}
}
