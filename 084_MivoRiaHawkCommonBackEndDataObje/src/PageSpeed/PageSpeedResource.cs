/*
 * Wraps one waterfall entry of a synthetic test as a resource for page speed analysis. The metric
 * constructor copies the URL, body, status, timing and raw headers. SetHeaders parses the raw
 * header text into lower-cased dictionaries, which the Get and Add header methods share. The
 * domain, decoded body text, resource type and image type are computed on first read and cached,
 * so later changes to headers, URL or body do not refresh them. Redirect chains are linked both
 * ways through Redirection and a parent back-link, and the chain getters walk those links.
 */
using System.Text;
using System;
using System.Text.RegularExpressions;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed
{
  public class PageSpeedResource
  {
    private byte[] _requestBody;
    private byte[] _responseBody;
    private int _responseBodyLength;
    private int _startTimeMSec;
    private int _firstByteMSec;
    private string _domain;
    private string _requestHeaders;
    private string _requestUrl;
    private string _responseBodyString;
    private string _responseHeaders;
    private string _responseHttpProtocol;
    private readonly Dictionary<string, string> _dictionaryRequestHeaders = new Dictionary<string, string>();
    private readonly Dictionary<string, string> _dictionaryResponseHeaders = new Dictionary<string, string>();
    private Uri _uri;
    /// <summary>
    /// Stays -1 until a status code is set, and GetResourceType then classifies the resource as
    /// Other.
    /// </summary>
    private int _statusCode = -1;
    /// <summary>
    /// Captures the protocol token at the start of a status line, e.g. HTTP/1.1 from "HTTP/1.1 200
    /// OK", ignoring case.
    /// </summary>
    private static readonly Regex RegexHttpProtocol = new Regex(@"^(HTTP/\d+\.\d+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    private ushort _testWaterfallItemIndex;
    /// <summary>
    /// Invalid marks an image type that has not been computed yet.
    /// </summary>
    private PageSpeedImageType _imageType = PageSpeedImageType.Invalid;
    /// <summary>
    /// The forward and back links of a redirect chain, kept in step by the Redirection setter.
    /// </summary>
    private PageSpeedResource _redirection;
    private PageSpeedResource _redirectionParent;
    /// <summary>
    /// Invalid marks a resource type that has not been computed yet.
    /// </summary>
    private PageSpeedResourceType _resourceType = PageSpeedResourceType.Invalid;
    private PageSpeedImage _image;
    private SyntheticNodeWaterfallMetric _metric;

    public PageSpeedResource() { }

    /// <summary>
    /// Takes the body from binary content if present. Otherwise it base64-decodes the text content,
    /// and failing that it uses the text content's UTF-8 bytes.
    /// </summary>
    public PageSpeedResource(SyntheticNodeWaterfallMetric metric)
    {
      _metric = metric;

      RequestUrl = metric.Name;

      

      _responseBody = metric.HttpResponseContentBinary;
      if (_responseBody == null && TagUtility.GetTagTypeFromContentType(metric.ContentType) == TagType.Text)
      {
        try
        {

          // Content types ending in +xml are not decoded, so their text falls through to the UTF-8
          // step below.
          if (!metric.ContentType.EndsWith("+xml"))
             _responseBody = Convert.FromBase64String(metric.HttpResponseContent);
        }
        catch (System.Exception ex)
        {

          // A decode failure is only written to the console; it leaves the body null, so the raw
          // text is used below.
          Console.WriteLine(ex.ToString());
          //microapp has unencoded html as content
          
        }
      }
      if (_responseBody == null)
      {
        if (!string.IsNullOrEmpty(metric.HttpResponseContent))
        {
          var originalBody = metric.HttpResponseContent;
          _responseBody = Encoding.UTF8.GetBytes(originalBody);
        }
        // The decompressed size is preferred when positive; e.g. 0 decompressed and 512
        // transferred gives 512.
        _responseBodyLength =  0 < metric.ContentBytesDecompressed ? metric.ContentBytesDecompressed : metric.ContentBytes;
      }

      _requestBody = metric.PostData;
      _statusCode = metric.ReturnCode;
      _startTimeMSec = metric.StartTimeMSec;

      SetRequestHeaders(metric.HttpRequestHeaders);
      SetResponseHeaders(metric.HttpResponseHeaders);

      _testWaterfallItemIndex = metric.WaterfallIndex;

      // Time to first byte is the sum of the normalized connect, SSL, send and wait phases, e.g.
      // 10 + 30 + 2 + 120 = 152 ms.
      _firstByteMSec = metric.ConnectTimeMSecNormalized + metric.SslTimeMSecNormalized + metric.SendTimeMSecNormalized + metric.WaitTimeMSecNormalized;
    }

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

    /// <summary>
    /// Computed once from Host. A null result is cached as an empty string, so a later RequestUrl
    /// change does not alter it.
    /// </summary>
    public string Domain
    {
      get
      {
        var domain = _domain;
        if (null == domain)
        {
          _domain = PageSpeedResourceUtility.GetDomainFromHost(Host) ?? string.Empty;
          domain = _domain;
        }

        return domain;
      }
    }

    /// <summary>
    /// The last resource of the redirect chain, or this one when it does not redirect.
    /// </summary>
    public PageSpeedResource Final
    {
      get { return null != _redirection ? RedirectionFinal : this; }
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
      get { return null != _uri ? _uri.Scheme : string.Empty; }
    }

    public string QueryString
    {
      get { return null != _uri ? _uri.Query : string.Empty; }
    }

    /// <summary>
    /// Setting a non-null target points that target's RedirectionParent at this resource; setting
    /// null clears the previous target's parent link.
    /// </summary>
    public PageSpeedResource Redirection
    {
      get { return _redirection; }
      set
      {
        var oldRedirection = _redirection;
        _redirection = value;
        if (null != _redirection)
          _redirection._redirectionParent = this;
        else if (null != oldRedirection)
          oldRedirection._redirectionParent = null;
      }
    }

    public PageSpeedResource RedirectionParent
    {
      get { return _redirectionParent; }
    }

    /// <summary>
    /// Walks parent links back to the first resource of the chain; gives null, not this resource,
    /// when there is no parent.
    /// </summary>
    public PageSpeedResource RedirectionParentTop
    {
      get
      {
        var parent = _redirectionParent;
        PageSpeedResource top = null;
        while (null != parent)
        {
          top = parent;
          parent = parent._redirectionParent;
        }

        return top;
      }
    }

    /// <summary>
    /// Walks forward links to the last redirect target; gives null when there is no redirection, a
    /// case Final covers by returning this resource.
    /// </summary>
    public PageSpeedResource RedirectionFinal
    {
      get
      {
        PageSpeedResource final = null;
        var redirection = _redirection;
        while (null != redirection)
        {
          final = redirection;
          redirection = redirection._redirection;
        }

        return final;
      }
    }

    public byte[] RequestBody
    {
      get { return _requestBody; }
      set { _requestBody = value; }
    }

    public int RequestHeadersLength
    {
      get { return null != _requestHeaders ? _requestHeaders.Length : 0; }
    }

    public int RequestBodyLength
    {
      get { return null != _requestBody ? _requestBody.Length : 0; }
    }

    /// <summary>
    /// Also parses the URL as absolute. A relative or malformed value leaves the Uri null, so Host,
    /// Protocol and QueryString return empty strings.
    /// </summary>
    public string RequestUrl
    {
      get { return _requestUrl; }
      set
      {
        _requestUrl = value;
        if (null != _requestUrl)
          Uri.TryCreate(_requestUrl, UriKind.Absolute, out _uri);
        else
          _uri = null;
      }
    }

    public int RequestUrlLength
    {
      get { return null != _requestUrl ? _requestUrl.Length : 0; }
    }

    public ushort TestWaterfallItemIndex
    {
      get { return _testWaterfallItemIndex; }
      set { _testWaterfallItemIndex = value; }
    }

    /// <summary>
    /// Shares its field with TestWaterfallItemIndex, so setting either one changes both.
    /// </summary>
    public ushort ResourceIndex
    {
      get { return _testWaterfallItemIndex; }
      set { _testWaterfallItemIndex = value; }
    }

    public byte[] ResponseBody
    {
      get { return _responseBody; }
      set { _responseBody = value; }
    }

    public int ResponseHeadersLength
    {
      get { return null != _responseHeaders ? _responseHeaders.Length : _responseBodyLength; }
      set { _responseBodyLength = value; }
    }

    /// <summary>
    /// Decodes the body as UTF-8 once and caches the text. A null body caches an empty string, and
    /// setting ResponseBody later does not refresh it.
    /// </summary>
    public string ResponseBodyString
    {
      get
      {
        var bodyString = _responseBodyString;
        if (null == bodyString)
        {
          if (null != _responseBody)
          {
            try
            {
              bodyString = Encoding.UTF8.GetString(_responseBody);
            }
            catch (System.Exception)
            {
            }
          }

          _responseBodyString = bodyString ?? string.Empty;
        }

        return _responseBodyString;
      }
    }

    public int ResponseBodyLength
    {
      get { return null != _responseBody ? _responseBody.Length : 0; }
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

    public SyntheticNodeWaterfallMetric Metric
    {
      get { return _metric; }
    }

    /// <summary>
    /// Gives an empty string, never null, when neither header is present, because both lookups fall
    /// back to empty.
    /// </summary>
    public string GetCookies()
    {
      // Apparently_order_ is important!
      // The first value takes precedence
      // cPicker assumes that the request always takes precedence (which might not always be true).
      var cookie = this.GetRequestHeader("cookie");
      if (string.IsNullOrEmpty(cookie))
        cookie = this.GetResponseHeader("set-cookie");

      return cookie;
    }

    /// <summary>
    /// Matches names by lower-casing them; a null name or a missing header gives an empty string.
    /// </summary>
    public string GetRequestHeader(string name)
    {
      string value = null;
      if (null == name || !_dictionaryRequestHeaders.TryGetValue(name.ToLowerInvariant(), out value))
        value = string.Empty;

      return value;
    }

    public string GetResponseHeader(string name)
    {
      string value = null;
      if (null == name || !_dictionaryResponseHeaders.TryGetValue(name.ToLowerInvariant(), out value))
        value = string.Empty;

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

    /// <summary>
    /// Drops values that are null, empty or whitespace only. A repeated name is joined with a
    /// comma, so adding a and then b stores "a,b".
    /// </summary>
    public void AddRequestHeader(string name, string value)
    {
      if (string.IsNullOrEmpty(value))
        return;

      value = value.Trim();
      if (value.Length == 0)
        return;

      var nameLowerCase = name.ToLowerInvariant();      
      string oldValue;
      if (!_dictionaryRequestHeaders.TryGetValue(nameLowerCase, out oldValue))
      {
        _dictionaryRequestHeaders.Add(nameLowerCase, value);
      }
      else
      {
        _dictionaryRequestHeaders[nameLowerCase] = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", oldValue, value);
      }
    }

    /// <summary>
    /// Follows the same rules as AddRequestHeader, for the response dictionary.
    /// </summary>
    public void AddResponseHeader(string name, string value)
    {
      if (string.IsNullOrEmpty(value))
        return;

      value = value.Trim();
      if (value.Length == 0)
        return;

      var nameLowerCase = name.ToLowerInvariant();      
      string oldValue;
      if (!_dictionaryResponseHeaders.TryGetValue(nameLowerCase, out oldValue))
      {
        _dictionaryResponseHeaders.Add(nameLowerCase, value);
      }
      else
      {
        _dictionaryResponseHeaders[nameLowerCase] = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", oldValue, value);
      }
    }

    /// <summary>
    /// Classifies by status code first. 301, 302, 303 and 307 are Redirect; 200, 203, 206 and 304
    /// go on to a content-type check; any other code is Other. The result is cached, so header
    /// changes after the first call are not seen.
    /// </summary>
    public PageSpeedResourceType GetResourceType()
     {
      var resourceType = _resourceType;
      if (PageSpeedResourceType.Invalid != resourceType)
      {
        return resourceType;
      }

      var isRequestReadyForCheck = false;
      resourceType = PageSpeedResourceType.Other;
      switch (_statusCode)
      {
        case 301:
        case 302:
        case 303:
        case 307:
          resourceType = PageSpeedResourceType.Redirect;
          break;
        case 200:
        case 203:
        case 206:
        case 304:
          isRequestReadyForCheck = true;
          break;
      }

      if (isRequestReadyForCheck)
      {
        // Cuts off the parameters after ';', e.g. "text/html; charset=utf-8" becomes text/html,
        // which yields Html.
        var contentType = GetResponseHeader("content-type").ToLowerInvariant();
        var index = contentType.IndexOf(';');
        if (0 < index)
          contentType = contentType.Substring(0, index);

        // Text types split into HTML, CSS, script-like types and plain Text. Script-like means any
        // type containing javascript, json or ecmascript, plus a few named ones.
        if (0 == contentType.IndexOf("text/", StringComparison.OrdinalIgnoreCase))
        {
          if (string.Equals(contentType, "text/html") || string.Equals(contentType, "text/html-sandboxed"))
          {
            resourceType = PageSpeedResourceType.Html;
          }
          else if (string.Equals(contentType, "text/css"))
          {
            resourceType = PageSpeedResourceType.Css;
          }
          else if (-1 != contentType.IndexOf("javascript", StringComparison.InvariantCulture)
                  || -1 != contentType.IndexOf("json", StringComparison.InvariantCulture)
                  || -1 != contentType.IndexOf("ecmascript", StringComparison.InvariantCulture)
                  || string.Equals(contentType, "text/livescript", StringComparison.InvariantCulture)
                  || string.Equals(contentType, "text/js", StringComparison.InvariantCulture)
                  || string.Equals(contentType, "text/jscript", StringComparison.InvariantCulture)
                  || string.Equals(contentType, "text/x-js", StringComparison.InvariantCulture))
          {
            resourceType = PageSpeedResourceType.JavaScript;
          }
          else
          {
            resourceType = PageSpeedResourceType.Text;
          }
        }
        else if (0 == contentType.IndexOf("image/", StringComparison.InvariantCulture))
        {
          resourceType = PageSpeedResourceType.Image;
        }
        else if (0 == contentType.IndexOf("application/", StringComparison.InvariantCulture))
        {
          if (-1 != contentType.IndexOf("javascript", StringComparison.InvariantCulture)
                  || -1 != contentType.IndexOf("json", StringComparison.InvariantCulture)
                  || -1 != contentType.IndexOf("ecmascript", StringComparison.InvariantCulture)
                  || string.Equals(contentType, "application/livescript", StringComparison.InvariantCulture)
                  || string.Equals(contentType, "application/js", StringComparison.InvariantCulture)
                  || string.Equals(contentType, "application/jscript", StringComparison.InvariantCulture)
                  || string.Equals(contentType, "application/x-js", StringComparison.InvariantCulture))
          {
            resourceType = PageSpeedResourceType.JavaScript;
          }
          else if (string.Equals(contentType, "application/xhtml+xml", StringComparison.InvariantCulture))
          {
            resourceType = PageSpeedResourceType.Html;
          }
          else if (string.Equals(contentType, "application/xml", StringComparison.InvariantCulture))
          {
            resourceType = PageSpeedResourceType.Text;
          }
          else if (string.Equals(contentType, "application/x-shockwave-flash", StringComparison.InvariantCulture))
          {
            resourceType = PageSpeedResourceType.Flash;
          }
        }
      }

      _resourceType = resourceType;
      return resourceType;
    }

    /// <summary>
    /// Only resources classified as Image get a specific type; all others, and unrecognised image
    /// formats, end as Unknown. The result is cached like the resource type.
    /// </summary>
    public PageSpeedImageType GetImageType()
    {
      var imageType = _imageType;
      if (PageSpeedImageType.Invalid != imageType)
      {
        return imageType;
      }

      imageType = PageSpeedImageType.Unknown;
      if (PageSpeedResourceType.Image == GetResourceType())
      {
        var contentType = GetResponseHeader("content-type").ToLowerInvariant();

        // Without a content type, the extension of the URL path decides, e.g. /img/logo.PNG gives
        // png and so Png; a path with no dot matches nothing.
        if (string.IsNullOrEmpty(contentType))
        {
          if (null != _uri)
          {
            var absolutePath = _uri.AbsolutePath;
            var lastDotIndex = absolutePath.LastIndexOf('.');
            var extension = 0 < lastDotIndex ? absolutePath.Substring(lastDotIndex + 1).ToLowerInvariant() : null;

            switch (extension)
            {
              case "png":
                imageType = PageSpeedImageType.Png;
                break;
              case "gif":
                imageType = PageSpeedImageType.Gif;
                break;
              case "jpg":
              case "jpeg":
                imageType = PageSpeedImageType.Jpeg;
                break;
              case "svg":
                imageType = PageSpeedImageType.Svg;
                break;
            }
          }
        }
        else
        {
          // Remove parameters
          var indexSemicolon = contentType.IndexOf(';');
          if (0 < indexSemicolon)
            contentType = contentType.Substring(0, indexSemicolon);

          if (string.Equals(contentType, "image/png", StringComparison.InvariantCulture))
          {
            imageType = PageSpeedImageType.Png;
          }
          else if (string.Equals(contentType, "image/gif", StringComparison.InvariantCulture))
          {
            imageType = PageSpeedImageType.Gif;
          }
          else if (string.Equals(contentType, "image/jpg", StringComparison.InvariantCulture) || string.Equals(contentType, "image/jpeg", StringComparison.InvariantCulture))
          {
            imageType = PageSpeedImageType.Jpeg;
          }
          else if (string.Equals(contentType, "image/svg+xml", StringComparison.InvariantCulture))
          {
            imageType = PageSpeedImageType.Svg;
          }
        }
      }

      _imageType = imageType;
      return imageType;
    }

    /// <summary>
    /// Stores the raw text and rebuilds the matching dictionary from scratch. Lines are split on
    /// newlines and trimmed, which also drops a trailing carriage return. A line with a colon after
    /// its first character becomes a name/value pair, and the Add methods merge repeated names.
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
        return;

      var lines = headers.Split('\n');
      var count = lines.Length;
      int indexColon;
      string name;
      string value;
      for (var i = 0; i < count; i++)
      {
        var line = lines[i].Trim();

        indexColon = line.IndexOf(':');
        if (0 < indexColon)
        {
          name = line.Substring(0, indexColon).Trim();

          if (indexColon < line.Length - 1)
            value = line.Substring(indexColon + 1).Trim();
          else
            value = string.Empty;

          if (isRequestHeaders)
            AddRequestHeader(name, value);
          else
            AddResponseHeader(name, value);
        }
        else if (!isRequestHeaders && null == _responseHttpProtocol)
        {
          var match = RegexHttpProtocol.Match(line);
          if (match.Success)
            _responseHttpProtocol = match.Groups[1].ToString();
        }
      }
    }
  }
}
