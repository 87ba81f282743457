/*
 * Models one HTTP request entry with method, URL, initiator URL, query string and post data, on
 * top of the cookie, header and size handling in the base class. It writes and reads JSON,
 * compares and randomizes itself, and builds a request header block. The four pool methods support
 * a shared domain and initiator table. The UpdateTo methods move the scheme and host of Url, or
 * the whole InitiatorUrl, into caller-owned pools and keep only an index. The UpdateFrom methods
 * reverse this, using the same pool lists. Write and Read carry either the string or the index, so
 * pooled requests serialize more compactly.
 */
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
    /// HTTP request information for one entry within a <c>Har</c>.  
    /// This class models a request entry within the log file.
    /// see <see href="http://groups.google.com/group/http-archive-specification/web/har-1-2-spec#HTTP_log_format_"/>
    /// <see href="http://groups.google.com/group/http-archive-specification/web/har-1-2-spec#log_object"/>
    /// </summary>
    public class HarRequest
        : HarCookieHeadersData, IEquatable<HarRequest>, IJsonReaderWriter, IRandomize
    {
        #region Private Fields

        /// <summary>
        /// Secure-scheme setting for Randomize, built from the values 0, 0, 0, 0, 1. It is used
        /// separately for both the request URL and the initiator URL.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsSecure = new RandomizeParameter(RandomizeIsSecureKey, 0, 0, 0, 0, 1);
        /// <summary>
        /// The choice list holds nine GET entries and one POST entry.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMethod = new RandomizeParameter(RandomizeMethodKey, new string[] { "GET", "GET", "GET", "GET", "GET", "GET", "GET", "GET", "GET", "POST" });
        /// <summary>
        /// Length bounds 8 and 16 for each random word used in the host and path of generated URLs.
        /// </summary>
        private static readonly RandomizeParameter RandomizeUrl = new EnglishStringRandomizeParameter(RandomizeUrlKey, 8, 16);

        private string _initiatorUrl;
        private string _method;
        private HarPostData _postData = new HarPostData();
        private HarQueryStringContainer _queryString = new HarQueryStringContainer();
        private string _url;
        /// <summary>
        /// Set only while the scheme and host of _url are stored in a domain pool. At that point
        /// _url holds just the part after the host's slash.
        /// </summary>
        private int? _indexDomainPool;
        /// <summary>
        /// Set only while _initiatorUrl has been moved into an initiator pool.
        /// UpdateToInitiatorPool nulls _initiatorUrl when it sets this.
        /// </summary>
        private int? _indexInitiatorPool;

        #endregion Private Fields

        #region Public Fields

        public const string RandomizeIsSecureKey = "HarRequest.IsSecure";
        public const string RandomizeMethodKey = "HarRequest.Method";
        public const string RandomizeUrlKey = "HarRequest.Url";

        public const string JsonParentKeyRequest = "request";
        /// <summary>
        /// Read accepts this short key and the short keys below as alternatives to the full names;
        /// Write emits only full names.
        /// </summary>
        public const string JsonParentKeyRequestAbbreviated = "rq";

        #endregion Public Fields

        #region Internal Fields

        internal const string JsonKeyInitiator = "initiator";
        internal const string JsonKeyMethod = "method";
        internal const string JsonKeyMethodAbbreviated = "m";
        internal const string JsonKeyUrl = "url";
        internal const string JsonKeyUrlAbbreviated = "u";
        internal const string JsonKeyIndexDomainPool = "did";
        internal const string JsonKeyIndexInitiatorPool = "iid";

        #endregion Internal Fields

        #region Public Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public HarRequest()
        {
        }

        /// <summary>
        /// Cnstructor.
        /// </summary>
        public HarRequest(HarRequest copyFrom)
            : base(copyFrom)
        {
            _indexDomainPool = copyFrom._indexDomainPool;
            _indexInitiatorPool = copyFrom._indexInitiatorPool;
            _initiatorUrl = copyFrom._initiatorUrl;
            _method = copyFrom._method;
            _postData = new HarPostData(copyFrom._postData);

            // When the source has no query parameters, this keeps the empty container from the
            // field initializer, so the two requests never share a container.
            if (0 < copyFrom._queryString.Count)
            {
                _queryString = new HarQueryStringContainer(copyFrom._queryString);
            }

            _url = copyFrom._url;
        }

        public HarRequest(string method, string url, string httpVersion,
            HarCookieContainer cookies, HarHeaderContainer headers, HarQueryStringContainer queryString, HarPostData postData, int headerSize, int bodySize)
            : base(httpVersion, cookies, headers, headerSize, bodySize)
        {
            Method = method;
            Url = url;

            // A non-null container passed in is stored as given, not copied, so the caller's
            // object and this request share it. A null argument keeps the empty default.
            if (null != queryString)
            {
                _queryString = queryString;
            }
            if (null != postData)
            {
                _postData = postData;
            }
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Property <c>HeaderInfo</c> retrieves the header block for the instance's associated HTTP request/response.
        /// </summary>
        /// <returns>A string containing the header block or <c>Null</c> if the header block has not been provided.</returns>
        public string HeaderInfo
        {
            get
            {
                string header = null;

                if (!String.IsNullOrEmpty(_url))
                {
                    var sb = new StringBuilder();
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0} {1} {2}\r\n",
                      _method ?? "GET", Path, HttpVersion ?? "HTTP/1.0");

                    Headers.AppendHeaderInfo(sb);
                    // Trim removes the trailing line break left by the request line or the last
                    // appended header.
                    header = sb.ToString().Trim();
                }

                return header;
            }
        }

        public int? IndexDomainPool
        {
            get
            {
                return _indexDomainPool;
            }
            set
            {
                _indexDomainPool = value;
            }    
        }

        public int? IndexInitiatorPool
        {
            get
            {
                return _indexInitiatorPool;
            }
            set
            {
                _indexInitiatorPool = value;
            }               
        }

        /// <summary>
        /// Property <c>InitatorUrl</c> sets or gets the initiator URL for a request.
        /// </summary>
        public string InitiatorUrl
        {
            get
            {
                return _initiatorUrl;
            }
            set
            {
                _initiatorUrl = value;
            }
        }

        /// <summary>
        /// Property <c>HttpMethod</c> sets or gets the HTTP method associated with a request.
        /// </summary>
        public string Method
        {
            get
            {
                return _method;
            }
            set
            {
                _method = value;
            }
        }

        /// <summary>
        /// Property <c>Path</c> gets the URI path of the request.
        /// </summary>
        public string Path
        {
            get
            {
                string uri = "/";

                int posLimiter = 8 <= _url.Length ? _url.IndexOf('/', 8) : -1;
                // The first '/' must come after index 8. A host-only URL, a slash too early, or a
                // URL shorter than 8 characters gives "/". _url must not be null.
                if (8 < posLimiter)
                {
                    int posEnd = _url.IndexOf('#', posLimiter + 1);
                    int lenSubstring = (-1 < posEnd) ? (posEnd - posLimiter) : (_url.Length - posLimiter);
                    uri = _url.Substring(posLimiter, lenSubstring);
                }
                return uri;
            }
        }

        /// <summary>
        /// Property <c>PostData</c> gets the POST data posted from the browser.
        /// </summary>
        /// <returns>An instance of <c>HarPostData</c> or <c>null</c> if the data is unavailable.</returns>
        public HarPostData PostData
        {
            get
            {
                return _postData;
            }
        }

        /// <summary>
        /// Property <c>QueryString</c> gets the query string <c>HarQueryString</c> instance.
        /// </summary>
        public HarQueryStringContainer QueryString
        {
            get
            {
                return _queryString;
            }
        }

        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
            }
        }



        #endregion Public Properties

        #region IJsonWriter Methods

        public override void Write(out JsonObject writer)
        {
            // The base class creates the JSON dictionary that the keys below are added to.
            base.Write(out writer);

            var dict = writer.DictionaryObject;

            if (!String.IsNullOrEmpty(_method))
            {
                dict[JsonKeyMethod] = new JsonObject(_method);
            }

            if (!String.IsNullOrEmpty(_url))
            {
                dict[JsonKeyUrl] = new JsonObject(_url);
            }

            if (_indexDomainPool != null)
            {
                dict[JsonKeyIndexDomainPool] = new JsonObject((long)_indexDomainPool);
            }

            // The initiator is written either as a full URL or as a pool index, never both. The
            // string takes priority when both are set.
            if (!String.IsNullOrEmpty(_initiatorUrl))
            {
                dict[JsonKeyInitiator] = new JsonObject(_initiatorUrl);
            }
            else if (_indexInitiatorPool != null)
            {
                dict[JsonKeyIndexInitiatorPool] = new JsonObject((long)_indexInitiatorPool);
            }


            JsonObject child;
            // An empty query string is omitted. Post data is always written while it is non-null.
            if ((_queryString != null) && (0 < _queryString.Count))
            {
                _queryString.Write(out child);
                dict["queryString"] = child;
            }

            if (_postData != null)
            {
                _postData.Write(out child);
                dict["postData"] = child;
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
            // Keys missing from the JSON leave the current field values unchanged, because nothing
            // is cleared before reading.
            base.Read(reader);

            JsonObject child;
            var target = reader.DictionaryObject;
            if (target != null)
            {
                // The short key is tried first, so if both forms are present, the short key's
                // value wins.
                if ((target.TryGetValue(JsonKeyMethodAbbreviated, out child)) || (target.TryGetValue(JsonKeyMethod, out child)))
                {
                    Method = child.StringObject;
                }
                if ((target.TryGetValue(JsonKeyUrlAbbreviated, out child)) || (target.TryGetValue(JsonKeyUrl, out child)))
                {
                    Url = child.StringObject;
                }

                if (target.TryGetValue(JsonKeyIndexDomainPool, out child))
                {
                    _indexDomainPool = (int)child.IntegerObject;
                }

                // This mirrors Write: when an initiator URL is present, the pool index key is not
                // read.
                if (target.TryGetValue(JsonKeyInitiator, out child))
                {
                    _initiatorUrl = child.StringObject;
                }
                else if (target.TryGetValue(JsonKeyIndexInitiatorPool, out child))
                {
                    _indexInitiatorPool = (int)child.IntegerObject;
                }

                if (target.TryGetValue("queryString", out child))
                {
                    _queryString.Read(child);
                }

                if (target.TryGetValue("postData", out child))
                {
                    _postData.Read(child);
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
        public bool Equals(HarRequest other)
        {
            // Each pool index matches only when both are null or both hold the same value. A
            // pooled request and its expanded form therefore compare unequal.
            bool equals = base.Equals(other) &&
                          String.Equals(_method, other._method) &&
                          String.Equals(_url, other._url) &&
                          String.Equals(_initiatorUrl, other._initiatorUrl) &&
                          ObjectUtility.Equals(_queryString, other._queryString) &&
                          ObjectUtility.Equals(_postData, other._postData) &&
                          ((!(_indexDomainPool.HasValue || other._indexDomainPool.HasValue)) ||
                              (_indexDomainPool.HasValue && other._indexDomainPool.HasValue && _indexDomainPool.Value.Equals(other._indexDomainPool.Value))) &&
                          ((!(_indexInitiatorPool.HasValue || other._indexInitiatorPool.HasValue)) ||
                              (_indexInitiatorPool.HasValue && other._indexInitiatorPool.HasValue && _indexInitiatorPool.Value.Equals(other._indexInitiatorPool.Value)));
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

            // The method comes from the RandomizeMethod list unless the parameter dictionary
            // supplies something else for its key.
            _method = RandomizeUtility.RandomString(parameters, RandomizeMethod);

            _url = string.Format(CultureInfo.InvariantCulture, "http{0}://www.{1}.com/{2}",
                RandomizeUtility.RandomBoolean(parameters, RandomizeIsSecure) ? "s" : string.Empty,
                RandomizeUtility.RandomString(parameters, RandomizeUrl).ToLowerInvariant(), RandomizeUtility.RandomString(parameters, RandomizeUrl));

            _initiatorUrl = string.Format(CultureInfo.InvariantCulture, "http{0}://www.{1}.com/{2}",
                RandomizeUtility.RandomBoolean(parameters, RandomizeIsSecure) ? "s" : string.Empty,
                RandomizeUtility.RandomString(parameters, RandomizeUrl).ToLowerInvariant(), RandomizeUtility.RandomString(parameters, RandomizeUrl));

            _queryString.Randomize(parameters);
            _postData.Randomize(parameters);
        }

        /// <summary>
        /// The containers are cleared in place rather than replaced, so references obtained from
        /// QueryString or PostData remain tied to this request.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _initiatorUrl = null;
            _method = null;
            _url = null;

            _queryString.Clear();
            _postData.Clear();

            _indexDomainPool = null;
            _indexInitiatorPool = null;

        }

        #endregion IRandomize Methods

        #region Public Methods

        public void UpdateToDomainPool(IDictionary<HarDomain, int> dictionaryDomainToIndex, IList<HarDomain> listDomainPool)
        {
            // This runs at most once per request. Afterwards _url no longer contains "://", so the
            // method returns early anyway.
            if (_indexDomainPool != null)
                return;

            int posSchemeSeparator = _url.IndexOf("://", System.StringComparison.Ordinal);
            if (-1 == posSchemeSeparator)
                return;


            // The search begins after the "://" separator. posLimiter is therefore either -1 or
            // past the host start, and "0 <" works as a found test.
            int posLimiter = _url.IndexOf('/', posSchemeSeparator + 3);

            string domain;
            int indexDomain;
            HarDomain hardomain = new HarDomain();
            if (0 < posLimiter)
            {
                domain = _url.Substring(0, posLimiter);
                _url = _url.Substring(posLimiter + 1);
            }
            else
            {
                domain = _url;
                _url = null;
            }

            string scheme = domain.Substring(0, posSchemeSeparator);
            // Only a case-insensitive "https" scheme marks the domain as secure. Any other scheme
            // is stored as not secure, and the scheme text itself is dropped.
            if (String.Equals("https", scheme, StringComparison.OrdinalIgnoreCase))
                hardomain.IsSecure = true;

            hardomain.Domain = domain.Substring(posSchemeSeparator + 3);

            // A domain not yet in the pool is appended, and its index is the list count before the
            // append. The dictionary and the list must stay in step for indexes to match
            // positions.
            if (!dictionaryDomainToIndex.TryGetValue(hardomain, out indexDomain))
            {
                indexDomain = listDomainPool.Count;
                dictionaryDomainToIndex.Add(hardomain, indexDomain);
                listDomainPool.Add(hardomain);
            }

            _indexDomainPool = indexDomain;
        }

        public void UpdateToInitiatorPool(IDictionary<string, int> dictionaryInitiatorToIndex, IList<string> listInitiatorPool)
        {
            if (_indexInitiatorPool != null || String.IsNullOrEmpty(_initiatorUrl))
                return;

            int indexInitiator;
            if (!dictionaryInitiatorToIndex.TryGetValue(_initiatorUrl, out indexInitiator))
            {
                indexInitiator = listInitiatorPool.Count;
                dictionaryInitiatorToIndex.Add(_initiatorUrl, indexInitiator);
                listInitiatorPool.Add(_initiatorUrl);
            }
            _initiatorUrl = null;

            _indexInitiatorPool = indexInitiator;
        }

        /// <summary>
        /// Must be given the same pool list that UpdateToDomainPool filled. An out-of-range index,
        /// or a null list, drops the index without rebuilding _url.
        /// </summary>
        public void UpdateFromDomainPool(IList<HarDomain> listDomainPool)
        {
            if (_indexDomainPool == null)
                return;

            int countDomains = (null != listDomainPool) ? listDomainPool.Count : 0;

            if (0 <= _indexDomainPool && _indexDomainPool < countDomains)
            {
                var hardomain = listDomainPool[(int)_indexDomainPool];
                _url = string.Format(CultureInfo.InvariantCulture, "http{0}://{1}/{2}",
                    (hardomain.IsSecure) ? "s" : string.Empty,
                    hardomain.Domain, _url);
            }

            _indexDomainPool = null;
        }

        public void UpdateFromInitiatorPool(IList<string> listInitiatorPool)
        {
            if (_indexInitiatorPool == null)
                return;

            int countInitiators = (null != listInitiatorPool) ? listInitiatorPool.Count : 0;
            // As with domains, an index outside the list is discarded and _initiatorUrl stays as
            // it was.
            if (0 <= _indexInitiatorPool && _indexInitiatorPool < countInitiators)
            {
                _initiatorUrl = listInitiatorPool[(int)_indexInitiatorPool];
            }

            _indexInitiatorPool = null;
        }

        public void AssignCookiesFromHeaders()
        {
            // The request passes true here, while HarResponse passes false for its own headers.
            base.AssignCookiesFromHeaders(true);
        }

        #endregion Public Methods
    }
}
