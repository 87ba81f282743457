using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.Har
{
    /// <summary>
    /// HTTP response information for one entry within a <c>Har</c>.  
    /// This class models a response entry within the log file.
    /// <see href="http://groups.google.com/group/http-archive-specification/web/har-1-2#HTTP_log_format"/>
    /// <see href="http://groups.google.com/group/http-archive-specification/web/har-1-2-spec#log_object"/>
    /// </summary>
    public class HarResponse
        : HarCookieHeadersData, IEquatable<HarResponse>, IJsonReaderWriter, IRandomize
    {
        #region Private Fields

        /// <summary>
        /// Draws whether a random response gets a redirect URL.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasRedirectUrl = new BooleanRandomizeParameter(RandomizeHasRedirectUrlKey);
        /// <summary>
        /// One of ten values is 1, so about 10% of random responses are from the cache.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsFromCache = new RandomizeParameter(RandomizeIsFromCacheKey, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1);        
        private static readonly RandomizeParameter RandomizeRedirectUrl = new EnglishStringRandomizeParameter(RandomizeRedirectUrlKey, 8, 16);
        /// <summary>
        /// 15 of 20 entries are 200. The others are 302, 304, 401, 404 and 500, each with a 5%
        /// chance.
        /// </summary>
        private static readonly RandomizeParameter RandomizeStatus = new RandomizeParameter(RandomizeStatusKey, 200, 200, 200, 200, 200, 200, 200, 200, 200, 200,
                                                                                                                200, 200, 200, 200, 200, 302, 304, 401, 404, 500);
        private bool _isFromCache;

        private int _status;
        private string _statusText;


        public const string RandomizeHasRedirectUrlKey = "HarResponse.HasRedirectUrl";
        public const string RandomizeIsFromCacheKey = "HarResponse.IsFromCache";

        public const string RandomizeRedirectUrlKey = "HarResponse.RedirectUrl";
        public const string RandomizeStatusKey = "HarResponse.Status";

        #endregion Private Fields

        #region Internal Constants

        public const string JsonParentKeyResponse = "response";
        public const string JsonParentKeyResponseAbbreviated = "rs";

        internal const string JsonKeyIsFromCache = "fromCache";
        internal const string JsonKeyIsFromCacheAbbreviated = "fc";
        internal const string JsonKeyStatus = "status";
        internal const string JsonKeyStatusAbbreviated = "st";
        internal const string JsonKeyStatusText = "statusText";
        internal const string JsonKeyStatusTextAbbreviated = "stx";
        internal const string JsonKeyRedirectUrl = "redirectURL";
        internal const string JsonKeyRedirectUrlAbbreviated = "rd";

        #endregion Internal Constants

        #region Private Fields

        private HarResponseContent _content = new HarResponseContent();

        private string _redirectUrl;

        #endregion Private Fields
        #region Public Constructors

        /// <summary>
        /// Creates a new instance of the <c>HarResponse</c> object.
        /// </summary>
        public HarResponse()
        {
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="copyFrom"><c>HarResponse</c> instance to copy the information from.</param>
        public HarResponse(HarResponse copyFrom)
            : base(copyFrom)
        {
            // The content is deep-copied, so the copy never shares it with the source.
            _content = new HarResponseContent(copyFrom._content);
            _isFromCache = copyFrom._isFromCache;
            _redirectUrl = copyFrom._redirectUrl;
            _status = copyFrom._status;
            _statusText = copyFrom._statusText;
        }

        /// <summary>
        /// Creates a new instance a <c>HarResponse</c> to represent a response entry for a HARE file.
        /// </summary>
        /// <param name="status">HTTP request status code.</param>
        /// <param name="statusText">HTTP request status text.</param>
        /// <param name="httpVersion">HTTP response protocol version.</param>
        /// <param name="cookies">Cookies for the associated request.</param>
        /// <param name="headers">Response headers.</param>
        /// <param name="content">Response content.</param>
        /// <param name="redirectUrl">HTTP header redirect value.</param>
        /// <param name="headerSize">HTTP header size.</param>
        /// <param name="bodySize">HTTP body size.</param>
        public HarResponse(int status, string statusText, string httpVersion,
                           HarCookieContainer cookies, HarHeaderContainer headers, HarResponseContent content, string redirectUrl,
                           int headerSize, int bodySize)
            : base(httpVersion, cookies, headers, headerSize, bodySize)
        {
            _status = status;
            StatusText = statusText;
            // A null content keeps the default empty instance.
            if (null != content)
            {
                _content = content;
            }
            RedirectUrl = redirectUrl;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Property <c>Content</c> gets the <c>HarResponseContent</c> instance.
        /// </summary>
        public HarResponseContent Content
        {
            get
            {
                return _content;
            }
        }

        /// <summary>
        /// Property <c>ContentBytes</c> gets the number of bytes of content composing the body of the response.
        /// </summary>
        public long ContentBytes
        {
            get
            {
                // The null check guards the content field, which is set only to non-null values in
                // the code shown.
                return (null == _content) ? 0 : _content.ContentBytes;
            }
        }

        /// <summary>
        /// Property <c>ContentBytesDecompressed</c> gets the decompressed number of bytes of content composing the body of the response.
        /// </summary>
        public long ContentBytesDecompressed
        {
            get
            {
                return (null == _content) ? 0 : _content.ContentBytesDecompressed;
            }
        }

        /// <summary>
        /// Property <c>HeaderInfo</c> retrieves the header block for the instance's associated HTTP request/response.
        /// </summary>
        /// <returns>A string containing the header block or <c>Null</c> if the header block has not been provided.</returns>
        public string HeaderInfo
        {
            get
            {
                string header = null;

                // A status of 0 means unset, so no status line is built and the result is null.
                if (0 < _status)
                {
                    var sb = new StringBuilder();
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0} {1} {2}\r\n",
                      HttpVersion ?? "HTTP/1.0", _status, StatusText);

                    Headers.AppendHeaderInfo(sb);

                    header = sb.ToString().Trim();
                }

                return header;
            }
        }

        /// <summary>
        /// Property <c>IsFromCache</c> gets or sets whether this response was served from a local browser cache.
        /// </summary>
        public bool IsFromCache
        {
            get
            {
                return _isFromCache;
            }
            set
            {
                _isFromCache = value;
            }
        }

        /// <summary>
        /// Property <c>RedirectURL</c> gets or sets the redirection URL.
        /// </summary>
        public string RedirectUrl
        {
            get
            {
                return _redirectUrl;
            }
            set
            {
                _redirectUrl = value;
            }
        }

        /// <summary>
        /// Property <c>Status</c> gets or sets HTTP response code.
        /// </summary>
        public int Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }

        /// <summary>
        /// Property <c>StatusText</c> gets or sets HTTP response text.
        /// </summary>
        public string StatusText
        {
            get
            {
                return _statusText;
            }
            set
            {
                _statusText = value;
            }
        }


        #endregion Public Properties

        #region IJsonWriter Methods

        public override void Write(out JsonObject writer)
        {
            base.Write(out writer);

            JsonObject child;
            var dict = writer.DictionaryObject;

            // Status is always written, even when it is 0.
            dict[JsonKeyStatus] = new JsonObject((long)_status);
            if (!String.IsNullOrEmpty(_statusText))
            {
                dict[JsonKeyStatusText] = new JsonObject(_statusText);
            }

            if (null != _content)
            {
                _content.Write(out child);
                dict["content"] = child;
            }

            if (!String.IsNullOrEmpty(_redirectUrl))
            {
                dict[JsonKeyRedirectUrl] = new JsonObject(_redirectUrl);
            }

            // The flag is written only when true. A missing key reads back as false.
            if (_isFromCache)
            {
                dict[JsonKeyIsFromCache] = new JsonObject((long)(_isFromCache ? 1 : 0));
            }
        }

        #endregion IJsonWriter Methods

        #region IJsonReader Methods

        /// <summary>
        /// Reads the specified JSON object into this instance.
        /// </summary>
        /// <param name="reader">JSON object to be read.</param>
        public override void Read(JsonObject reader)
        {
            base.Read(reader);

            JsonObject child;
            var dict = reader.DictionaryObject;
            if (null != dict)
            {
                // The full key is tried before the short one here, the reverse of the other
                // fields.
                if ((dict.TryGetValue(JsonKeyStatus, out child)) || (dict.TryGetValue(JsonKeyStatusAbbreviated, out child)))
                {
                    _status = (int)child.IntegerObject;
                }

                if ((dict.TryGetValue(JsonKeyStatusTextAbbreviated, out child)) || (dict.TryGetValue(JsonKeyStatusText, out child)))
                {
                    StatusText = child.StringObject;
                }

                // "co" is the short content key and is checked first.
                if ((dict.TryGetValue("co", out child)) || (dict.TryGetValue("content", out child)))
                {
                    _content.Read(child);
                }

                if ((dict.TryGetValue(JsonKeyRedirectUrlAbbreviated, out child)) || (dict.TryGetValue(JsonKeyRedirectUrl, out child)))
                {
                    RedirectUrl = child.StringObject;
                }

                if ((dict.TryGetValue(JsonKeyIsFromCacheAbbreviated, out child)) || (dict.TryGetValue(JsonKeyIsFromCache, out child)))
                {
                    // Only the value 1 means true. Any other number reads as false.
                    _isFromCache = 1L == child.IntegerObject;
                }
            }
        }

        #endregion IJsonReader Methods

        #region IEquatable Methods

        /// <summary>
        /// Tests whether the speicifed instance is equal to this one.
        /// </summary>
        /// <param name="other">Other instance to be tested.</param>
        /// <returns>Whether the specified instance is equal to this one.</returns>
        public bool Equals(HarResponse other)
        {
            // The cache flag is not compared, so two responses that differ only in IsFromCache are
            // equal.
            var equals = base.Equals(other) &&
                         _status.Equals(other._status) &&
                         String.Equals(_statusText, other._statusText) &&
                         ObjectUtility.Equals(_content, other._content) &&
                         String.Equals(_redirectUrl, other._redirectUrl);
            return equals;
        }

        #endregion IEquatable Methods

        #region IRandomize Methods

        /// <summary>
        /// Randomizes all this instance's members.
        /// </summary>
        /// <param name="parameters">Randomization parameters.</param>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            _status = RandomizeUtility.RandomInt(parameters, RandomizeStatus);
            if (0 < _status)
            {
                if ((200 <= _status) && (300 > _status))
                {
                    StatusText = "OK";
                }
                else if ((300 <= _status) && (400 > _status))
                {
                    // Every 3xx status gets one of three texts at random, chosen from 0 to 2
                    // inclusive.
                    switch (RandomizeUtility.RandomInt(0, 2, true))
                    {
                        case 1:
                            StatusText = "Moved Temporarilty";
                            break;
                        case 2:
                            StatusText = "Found";
                            break;
                        case 0:
                        default:
                            StatusText = "Redirect";
                            break;
                    }
                }
                else if ((400 <= _status) && (500 > _status))
                {
                    switch (_status)
                    {
                        case 401:
                            StatusText = "Unauthorized";
                            break;
                        case 403:
                            StatusText = "Forbidden";
                            break;
                        // Any 4xx status other than 401 or 403 gets "Not Found".
                        case 404:
                        default:
                            StatusText = "Not Found";
                            break;
                    }
                }
                else
                {
                    // Every status from 500 up gets "Bad".
                    StatusText = "Bad";
                }
            }

            _content.Randomize(parameters);

            // The redirect URL is set only on some draws. When none is drawn, the value set before
            // this call is kept.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasRedirectUrl))
            {
                RedirectUrl = string.Format(CultureInfo.InvariantCulture, "http://www.{0}.com/", RandomizeUtility.RandomString(parameters, RandomizeRedirectUrl));
            }

            _isFromCache = RandomizeUtility.RandomBoolean(parameters, RandomizeIsFromCache);
        }

        public override void Clear()
        {
            base.Clear();

            _content.Clear();
            _isFromCache = false;
            _redirectUrl = null; 
            _status = 0;

            _statusText = null;
        }

        #endregion IRandomize Methods

        #region Public Methods

        /// <summary>
        /// Assigns all request cookies from the response headers (Set-Cookie).
        /// </summary>       
        public void AssignCookiesFromHeaders()
        {
            // false marks response-side cookie parsing from Set-Cookie headers.
            base.AssignCookiesFromHeaders(false);
        }

        #endregion Public Methods
    }
}
