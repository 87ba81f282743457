/*
 * Models the response half of a HAR entry: status code and text, response content, redirect URL
 * and a from-cache flag, layered on the cookie, header, version and size handling of
 * HarCookieHeadersData. Write emits the full JSON keys, while Read accepts both full and
 * abbreviated ones. Randomize draws a status code first and then picks a status text that fits its
 * class. HeaderInfo builds an HTTP status line plus the header lines from the same fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.Har {

    public class HarResponse : HarCookieHeadersData, IEquatable<HarResponse> {

        #region Common Constants

        public const string RandomizeHasRedirectUrlKey = "HarResponse.HasRedirectUrl";

        public const string RandomizeIsFromCacheKey = "HarResponse.IsFromCache";

        public const string RandomizeRedirectUrlKey = "HarResponse.RedirectUrl";

        public const string RandomizeStatusKey = "HarResponse.Status";

        #endregion Common Constants

        #region Public Constants

        public const string JsonParentKeyResponse = "response";

        public const string JsonParentKeyResponseAbbreviated = "rs";

        #endregion Public Constants

        #region Internal Constants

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

        private bool _isFromCache;

        private int _status;

        private string _statusText;

        private string _redirectUrl;

        /// <summary>
        /// Starts non-null so that Read and Randomize can fill it in place; Clear empties it rather
        /// than replacing it.
        /// </summary>
        private HarResponseContent _content = new HarResponseContent();

        #endregion Private Fields

        #region Public Properties

        public HarResponseContent Content => _content;

        /// <summary>
        /// Zero when there is no content object.
        /// </summary>
        public long ContentBytes => _content?.ContentBytes ?? 0;

        public long ContentBytesDecompressed => _content?.ContentBytesDecompressed ?? 0;

        /// <summary>
        /// Produces 'VERSION STATUS TEXT' followed by the header lines, defaulting the version to
        /// HTTP/1.0; returns null while the status is zero or negative, as it is after Clear.
        /// </summary>
        public string HeaderInfo {
            get {
                string headerInfo = null;
                if (0 < _status) {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0} {1} {2}\r\n",
                                     HttpVersion ?? "HTTP/1.0",
                                    _status, StatusText);
                    Headers.AppendHeaderInfo(sb);
                    headerInfo = sb.ToString().Trim();
                }
                return headerInfo;
            }
        }

        public bool IsFromCache {
            get => _isFromCache;
            set => _isFromCache = value;
        }

        public string RedirectUrl {
            get => _redirectUrl;
            set => _redirectUrl = value;
        }
        public int Status {
            get => _status;
            set => _status = value;
        }
        public string StatusText {
            get => _statusText;
            set => _statusText = value;
        }
        #endregion Public Properties

        #region Public Constructors
        public HarResponse() { }

        /// <summary>
        /// Content is deep-copied through its copy constructor; the other fields are values or
        /// strings.
        /// </summary>
        public HarResponse(HarResponse copyFrom) : base(copyFrom) {
            _content = new HarResponseContent(copyFrom._content);
            _isFromCache = copyFrom._isFromCache;
            _redirectUrl = copyFrom._redirectUrl;
            _status = copyFrom._status;
            _statusText = copyFrom._statusText;
        }

        /// <summary>
        /// A non-null content is stored by reference; null keeps the default empty content.
        /// </summary>
        public HarResponse(int status, string statusText,
                    string httpVersion, HarCookieContainer cookies, HarHeaderContainer headers, HarResponseContent content,
                    string redirectUrl,
                    int headerSize, int bodySize)
            : base(httpVersion, cookies, headers, headerSize, bodySize) {
            _status = status;
            StatusText = statusText;
            if (null != content) _content = content;
            RedirectUrl = redirectUrl;
        }

        #endregion Public Constructors

        #region Private Static Fields

        private static readonly RandomizeParameter RandomizeHasRedirectUrl = new BooleanRandomizeParameter(HarResponse.RandomizeHasRedirectUrlKey);

        /// <summary>
        /// Value list for the cache-flag draw: nine 0 entries and one 1.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsFromCache = new RandomizeParameter(HarResponse.RandomizeIsFromCacheKey,
                                                                                                  0L, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 1L);

        private static readonly RandomizeParameter RandomizeRedirectUrl = new EnglishStringRandomizeParameter(HarResponse.RandomizeRedirectUrlKey,
                                                                                                                8, 16);

        /// <summary>
        /// Value list for the status draw: fifteen 200 entries followed by 302, 304, 401, 404 and
        /// 500.
        /// </summary>
        private static readonly RandomizeParameter RandomizeStatus = new RandomizeParameter(HarResponse.RandomizeStatusKey,
                                                                                             200L, 200L, 200L, 200L, 200L, 200L, 200L, 200L, 200L, 200L, 200L, 200L, 200L, 200L, 200L, 302L, 304L, 401L, 404L, 500L);

        #endregion Private Static Fields

        #region Public Methods

        /// <summary>
        /// Status is always written, even when it is zero; status text, content and redirect URL
        /// are written only when present, and the cache flag only when true, as the integer 1.
        /// </summary>
        public override void Write(out JsonObject writer) {
            base.Write(out writer);
            IDictionary<string, JsonObject> writerDict = writer.DictionaryObject;
            writerDict[HarResponse.JsonKeyStatus] = new JsonObject(_status);

            if (!String.IsNullOrEmpty(_statusText))
                writerDict[HarResponse.JsonKeyStatusText] = new JsonObject(_statusText);
            if (null != _content) {
                _content.Write(out JsonObject jsonObject);
                writerDict["content"] = jsonObject;
            }

            if (!String.IsNullOrEmpty(_redirectUrl))
                writerDict[HarResponse.JsonKeyRedirectUrl] = new JsonObject(_redirectUrl);
            if (_isFromCache)
                writerDict[HarResponse.JsonKeyIsFromCache] = new JsonObject(_isFromCache ? 1 : 0);
        }

        /// <summary>
        /// Applies only the keys that are present. Status checks the full key before the
        /// abbreviated one, while the other fields check the abbreviated key first; content is read
        /// from 'co' or 'content'.
        /// </summary>
        public override void Read(JsonObject reader) {
            base.Read(reader);
            IDictionary<string, JsonObject> readerDict = reader.DictionaryObject;
            if (null != readerDict) {
                if (readerDict.TryGetValue(HarResponse.JsonKeyStatus, out JsonObject strObj) ||
                    readerDict.TryGetValue(HarResponse.JsonKeyStatusAbbreviated, out strObj)) {
                    _status = (int)strObj.IntegerObject;
                }
                if (readerDict.TryGetValue(HarResponse.JsonKeyStatusTextAbbreviated, out strObj) ||
                    readerDict.TryGetValue(HarResponse.JsonKeyStatusText, out strObj)) {
                    StatusText = strObj.StringObject;
                }

                if (readerDict.TryGetValue("co", out strObj) ||
                    readerDict.TryGetValue("content", out strObj)) {
                    _content.Read(strObj);
                }

                if (readerDict.TryGetValue(HarResponse.JsonKeyRedirectUrlAbbreviated, out strObj) ||
                    readerDict.TryGetValue(HarResponse.JsonKeyRedirectUrl, out strObj)) {
                    RedirectUrl = strObj.StringObject;
                }
                if (readerDict.TryGetValue(HarResponse.JsonKeyIsFromCacheAbbreviated, out strObj) ||
                    readerDict.TryGetValue(HarResponse.JsonKeyIsFromCache, out strObj)) {
                    // Any integer other than 1 reads as false.
                    _isFromCache = 1 == strObj.IntegerObject;
                }
            }
        }

        /// <summary>
        /// The from-cache flag is not part of the comparison, so responses that differ only there
        /// compare equal.
        /// </summary>
        public bool Equals(HarResponse other) {
            bool result = base.Equals(other) && _status.Equals(other._status) && String.Equals(_statusText, other._statusText) &&
                          ObjectUtility.Equals(_content, other._content) && String.Equals(_redirectUrl, other._redirectUrl);

            return result;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            base.Randomize(parameters);
            // The status text follows the class of the drawn code: 2xx gives OK and 3xx picks one
            // of three texts at random. In 4xx, 401 and 403 map to their names and anything else,
            // 404 included, maps to Not Found. Any other positive code gives Bad, and a status of
            // zero or less leaves StatusText unchanged.
            _status = parameters.RandomInt(HarResponse.RandomizeStatus);
            if (0 < _status) {
                if (200 <= _status && 300 > _status) { StatusText = "OK"; } else if (300 <= _status && 400 > _status) {
                    switch (RandomizeUtility.RandomInt(0, 2, true)) {
                        case 0: StatusText = "Redirect"; break;
                        case 1: StatusText = "Moved Temporarilty"; break;
                        case 2: StatusText = "Found"; break;
                    }
                } else if (400 <= _status && 500 > _status) {
                    switch (_status) {
                        case 401: StatusText = "Unauthorized"; break;
                        case 403: StatusText = "Forbidden"; break;
                        case 404:
                        default: StatusText = "Not Found"; break;
                    }
                } else { StatusText = "Bad"; }
            }
            _content.Randomize(parameters);
            // RedirectUrl is assigned only when this draw is true; otherwise it keeps its previous
            // value.
            if (parameters.RandomBoolean(HarResponse.RandomizeHasRedirectUrl)) {
                RedirectUrl = string.Format(CultureInfo.InvariantCulture,
                                            "http://www.{0}.com/",
                                            parameters.RandomString(HarResponse.RandomizeRedirectUrl));
            }
            _isFromCache = parameters.RandomBoolean(HarResponse.RandomizeIsFromCache);
        }

        /// <summary>
        /// Resets the status to 0, which makes HeaderInfo return null until a status is set again.
        /// </summary>
        public override void  Clear() {
            base.Clear();

            _content.Clear();
            _isFromCache = false;
            _redirectUrl = null;
            _status = 0;
            _statusText = null;
            
        }

        /// <summary>
        /// Passes false to the base overload, whereas HarRequest passes true.
        /// </summary>
        public void AssignCookiesFromHeaders() {
            AssignCookiesFromHeaders(false);
        }

        #endregion Public Methods
    }
}
