/*
 * Models the request half of a HAR entry: method, URL, initiator URL, query string and post data,
 * layered on the cookie, header, version and size handling of HarCookieHeadersData. Besides plain
 * JSON reading and writing, it can compact itself. The scheme and host of the URL go into a shared
 * domain pool, the initiator URL goes into a shared initiator pool, and only their indexes are
 * kept. To use the pools, callers run the UpdateTo methods before Write and the UpdateFrom methods
 * after Read, with the same pool lists in the same order. HeaderInfo and Path derive an HTTP
 * request line from the stored fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MivoRia.Common.Core.Har {
    public class HarRequest : HarCookieHeadersData, IEquatable<HarRequest> {

        #region Common Constants

        public const string RandomizeIsSecureKey = "HarRequest.IsSecure";

        public const string RandomizeMethodKey = "HarRequest.Method";

        public const string RandomizeUrlKey = "HarRequest.Url";

        #endregion Common Constants

        #region Public Constants

        public const string JsonParentKeyRequest = "request";

        public const string JsonParentKeyRequestAbbreviated = "rq";

        #endregion Public Constants

        #region Internal Constants

        internal const string JsonKeyInitiator = "initiator";

        internal const string JsonKeyMethod = "method";

        /// <summary>
        /// Read checks the abbreviated key for method and URL before the full one, while Write
        /// emits only the full keys.
        /// </summary>
        internal const string JsonKeyMethodAbbreviated = "m";

        internal const string JsonKeyUrl = "url";

        internal const string JsonKeyUrlAbbreviated = "u";

        /// <summary>
        /// Keys for the pool indexes, which are written in place of the full URL host or initiator
        /// once the UpdateTo methods have run.
        /// </summary>
        internal const string JsonKeyIndexDomainPool = "did";

        internal const string JsonKeyIndexInitiatorPool = "iid";

        #endregion Internal Constants

        #region Private Fields

        private string _initiatorUrl;

        private string _method;

        private string _url;

        /// <summary>
        /// Set while the scheme and host of _url live in the domain pool; during that time _url
        /// holds only the text after the host's slash.
        /// </summary>
        private int? _indexDomainPool;

        /// <summary>
        /// Set while the initiator URL lives in the initiator pool; during that time _initiatorUrl
        /// is null.
        /// </summary>
        private int? _indexInitiatorPool;

        private HarPostData _postData = new HarPostData();

        private HarQueryStringContainer _queryString = new HarQueryStringContainer();

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Builds 'METHOD PATH VERSION' followed by the header lines, defaulting to GET and
        /// HTTP/1.0, and trims surrounding whitespace; returns null when there is no URL.
        /// </summary>
        public string HeaderInfo {
            get {
                string headerInfo = null;
                if (!string.IsNullOrEmpty(_url)) {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0} {1} {2}\r\n",
                                    _method ?? "GET",
                                    Path,
                                    HttpVersion ?? "HTTP/1.0");
                    Headers.AppendHeaderInfo(sb);
                    headerInfo = sb.ToString().Trim();
                }
                return headerInfo;
            }
        }

        public int? IndexDomainPool {
            get => _indexDomainPool;
            set => _indexDomainPool = value;
        }
        public int? IndexInitiatorPool {
            get => _indexInitiatorPool;
            set => _indexInitiatorPool = value;
        }
        public string InitiatorUrl {
            get => _initiatorUrl;
            set => _initiatorUrl = value;
        }

        public string Method {
            get => _method;
            set => _method = value;
        }

        public string Path {
            get {
                string path = "/";
                int pathIndex = 8 <= _url.Length ? _url.IndexOf('/', 8) : -1;
                if (8 < pathIndex) {
                    int fragmentHashMarkIndex = _url.IndexOf('#', pathIndex + 1);
                    int pathLength = fragmentHashMarkIndex < pathIndex ? _url.Length - pathIndex
                                                                        : fragmentHashMarkIndex - pathIndex;
                    path = _url.Substring(pathIndex, pathLength);
                }
                return path;
            }
        }

        public HarPostData PostData => _postData;

        public HarQueryStringContainer QueryString => _queryString;

        public string Url {
            get => _url;
            set => _url = value;
        }

        #endregion Public Properties

        #region Public Constructors
        public HarRequest() { }

        /// <summary>
        /// Post data is always deep-copied; the query string is copied only when non-empty,
        /// otherwise this object keeps its own fresh empty container.
        /// </summary>
        public HarRequest(HarRequest copyFrom) : base(copyFrom) {
            _indexDomainPool = copyFrom._indexDomainPool;
            _indexInitiatorPool = copyFrom._indexInitiatorPool;
            _initiatorUrl = copyFrom._initiatorUrl;
            _method = copyFrom._method;
            _postData = new HarPostData(copyFrom._postData);
            if (0 < copyFrom._queryString.Count)
                _queryString = new HarQueryStringContainer(copyFrom._queryString);
            _url = copyFrom._url;
        }

        /// <summary>
        /// A non-null query string or post data is stored by reference, not copied; null leaves the
        /// default empty instance in place.
        /// </summary>
        public HarRequest(string method, string url,
                            string httpVersion, HarCookieContainer cookies, HarHeaderContainer headers,
                            HarQueryStringContainer queryString, HarPostData postData,
                            int headerSize, int bodySize)
            : base(httpVersion, cookies, headers, headerSize, bodySize) {

            Method = method;
            Url = url;
            if (null != queryString) _queryString = queryString;
            if (null != postData) _postData = postData;
        }

        #endregion Public Constructors

        #region Private Static Fields

        /// <summary>
        /// Value list for the secure-scheme draw: four 0 entries and one 1.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsSecure = new RandomizeParameter(HarRequest.RandomizeIsSecureKey,
                                                                                              0L, 0L, 0L, 0L, 1L);

        /// <summary>
        /// Value list for the method draw: nine GET entries and one POST.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMethod = new RandomizeParameter(HarRequest.RandomizeMethodKey,
                                                                                             "GET", "GET", "GET", "GET", "GET",
                                                                                             "GET", "GET", "GET", "GET", "POST");

        private static readonly RandomizeParameter RandomizeUrl = new EnglishStringRandomizeParameter(HarRequest.RandomizeUrlKey,
                                                                                                       8, 16);

        #endregion Private Static Fields

        #region Public Methods

        /// <summary>
        /// Writes the base fields first, then adds only non-empty values under the full keys; an
        /// empty query string is left out, while post data is always written.
        /// </summary>
        public override void Write(out JsonObject writer) {
            base.Write(out writer);
            IDictionary<string, JsonObject> writerDict = writer.DictionaryObject;

            if (!String.IsNullOrEmpty(_method))
                writerDict[HarRequest.JsonKeyMethod] = new JsonObject(_method);
            if (!String.IsNullOrEmpty(_url))
                writerDict[HarRequest.JsonKeyUrl] = new JsonObject(_url);
            if (_indexDomainPool.HasValue)
                writerDict[HarRequest.JsonKeyIndexDomainPool] = new JsonObject(_indexDomainPool.Value);
            // Initiator URL and initiator pool index never both appear in the output: the URL wins
            // when it is present, otherwise the index is written.
            if (!String.IsNullOrEmpty(_initiatorUrl))
                writerDict[HarRequest.JsonKeyInitiator] = new JsonObject(_initiatorUrl);
            else if (_indexInitiatorPool.HasValue)
                writerDict[HarRequest.JsonKeyIndexInitiatorPool] = new JsonObject(_indexInitiatorPool.Value);

            if (null != _queryString && 0 < _queryString.Count) {
                _queryString.Write(out JsonObject jsonObject);
                writerDict[HarQueryStringContainer.JsonParentKeyQueryString] = jsonObject;
            }

            if (null != _postData) {
                _postData.Write(out JsonObject jsonObject);
                writerDict["postData"] = jsonObject; ;
            }
        }

        /// <summary>
        /// Applies only the keys that are present; fields whose keys are absent keep their current
        /// values, and the base fields are read first.
        /// </summary>
        public override void Read(JsonObject reader) {
            base.Read(reader);
            IDictionary<string, JsonObject> readerDict = reader.DictionaryObject;
            if (null != readerDict) {
                if (readerDict.TryGetValue(HarRequest.JsonKeyMethodAbbreviated, out JsonObject strObj) ||
                    readerDict.TryGetValue(HarRequest.JsonKeyMethod, out strObj)) {
                    Method = strObj.StringObject;
                }

                if (readerDict.TryGetValue(HarRequest.JsonKeyUrlAbbreviated, out strObj) ||
                    readerDict.TryGetValue(HarRequest.JsonKeyUrl, out strObj)) {
                    Url = strObj.StringObject;
                }

                // The integer value is cast to int. As in Write, an initiator URL takes precedence
                // over the initiator index when both keys exist.
                if (readerDict.TryGetValue(HarRequest.JsonKeyIndexDomainPool, out JsonObject indexObj))
                    _indexDomainPool = (int)indexObj.IntegerObject;
                if (readerDict.TryGetValue(HarRequest.JsonKeyInitiator, out JsonObject initiatorObj))
                    _initiatorUrl = initiatorObj.StringObject;
                else if (readerDict.TryGetValue(HarRequest.JsonKeyIndexInitiatorPool, out indexObj))
                    _indexInitiatorPool = (int)indexObj.IntegerObject;

                if (readerDict.TryGetValue(HarQueryStringContainer.JsonParentKeyQueryString, out JsonObject qsObj))
                    _queryString.Read(qsObj);
                if (readerDict.TryGetValue("postData", out JsonObject postDataObj))
                    _postData.Read(postDataObj);

            }
        }

        /// <summary>
        /// Compares the base fields, the strings, the query string and the post data, then both
        /// pool indexes; two missing indexes count as equal, and a missing index never equals a set
        /// one.
        /// </summary>
        public bool Equals(HarRequest other) {
            bool result = base.Equals(other) && String.Equals(_method, other._method) && String.Equals(_url, other._url) &&

            String.Equals(_initiatorUrl, other._initiatorUrl) &&
                          ObjectUtility.Equals(_queryString, other._queryString) && ObjectUtility.Equals(_postData, other._postData) &&
                          ((!_indexDomainPool.HasValue && !other._indexDomainPool.HasValue) ||
                              (_indexDomainPool.HasValue && other._indexDomainPool.HasValue && _indexDomainPool.Value.Equals(other._indexDomainPool.Value))) &&
                          ((!_indexInitiatorPool.HasValue && !other._indexInitiatorPool.HasValue) ||
                              (_indexInitiatorPool.HasValue && other._indexInitiatorPool.HasValue && _indexInitiatorPool.Value.Equals(other._indexInitiatorPool.Value)));
            return result;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            base.Randomize(parameters);
            _method = parameters.RandomString(HarRequest.RandomizeMethod);
            _url = string.Format(CultureInfo.InvariantCulture,
                                 "http{0}://www.{1}.com/{2}",
                                 parameters.RandomBoolean(HarRequest.RandomizeIsSecure) ? "s" : string.Empty,
                                 parameters.RandomString(HarRequest.RandomizeUrl).ToLowerInvariant(),
                                 parameters.RandomString(HarRequest.RandomizeUrl));
            _initiatorUrl = string.Format(CultureInfo.InvariantCulture,
                                          "http{0}://www.{1}.com/{2}",
                                          parameters.RandomBoolean(HarRequest.RandomizeIsSecure) ? "s" : string.Empty,
                                          parameters.RandomString(HarRequest.RandomizeUrl).ToLowerInvariant(),
                                          parameters.RandomString(HarRequest.RandomizeUrl));

            // The query-string container clears itself before refilling, so earlier entries do not
            // survive.
            _queryString.Randomize(parameters);
            _postData.Randomize(parameters);
        }

        /// <summary>
        /// Also drops both pool indexes, so a cleared request no longer refers to any pool entry.
        /// </summary>
        public override void Clear() {
            base.Clear();

            _initiatorUrl = null;
            _method = null;
            _url = null;

            _queryString.Clear();
            _postData.Clear();

            _indexDomainPool = null;
            _indexInitiatorPool = null;
        }

        public void UpdateToDomainPool(IDictionary<HarDomain, int> dictionaryDomainToIndex,
                                        IList<HarDomain> listDomainPool) {
            if (_indexDomainPool.HasValue) return;
            int separatorIndex = _url.IndexOf(@":" + @"//", StringComparison.Ordinal);
            if (-1 == separatorIndex) return;
            int pathIndex = _url.IndexOf('/', separatorIndex + 3), result;
            string domain;
            HarDomain domainObj = new HarDomain();
            if (0 < pathIndex) {
                domain = _url.Substring(0, pathIndex);
                _url = _url.Substring(pathIndex + 1);
            } else {
                domain = _url;
                _url = null;
            }

            if (string.Equals(@"https", domain.Substring(0, separatorIndex), StringComparison.OrdinalIgnoreCase)) domainObj.IsSecure = true;
            domainObj.Domain = domain.Substring(separatorIndex + 3);
            // A new domain gets the next list position as its index and is added to both the
            // dictionary and the list, which keeps the two aligned; a domain already seen reuses
            // its index.
            if (!dictionaryDomainToIndex.TryGetValue(domainObj, out result)) {
                result = listDomainPool.Count;
                dictionaryDomainToIndex.Add(domainObj, result);
                listDomainPool.Add(domainObj);
            }
            _indexDomainPool = result;
        }

        public void UpdateToInitiatorPool(IDictionary<string, int> dictionaryInitiatorToIndex,
                                           IList<string> listInitiatorPool) {
            // Skips when the request is already indexed or has no initiator URL to pool.
            if (_indexInitiatorPool.HasValue || string.IsNullOrEmpty(_initiatorUrl)) return;

            int result;
            if (!dictionaryInitiatorToIndex.TryGetValue(_initiatorUrl, out result)) {
                result = listInitiatorPool.Count;
                dictionaryInitiatorToIndex.Add(_initiatorUrl, result);
                listInitiatorPool.Add(_initiatorUrl);
            }
            // Clearing the URL makes Write emit the index instead of the initiator string.
            _initiatorUrl = null;
            _indexInitiatorPool = result;
        }

        /// <summary>
        /// Rebuilds http(s)://host/ plus the stored remainder from the pool entry, so a URL pooled
        /// without a path comes back ending in '/'. The index is cleared even when it is out of
        /// range or the list is null, which leaves _url as the bare remainder.
        /// </summary>
        public void UpdateFromDomainPool(IList<HarDomain> listDomainPool) {
            if (!_indexDomainPool.HasValue) return;
            int listDomainCount = null != listDomainPool ? listDomainPool.Count : 0;
            int indexDomain = _indexDomainPool.Value;
            if (0 <= indexDomain && indexDomain < listDomainCount) {
                HarDomain domain = listDomainPool[indexDomain];
                _url = string.Format(CultureInfo.InvariantCulture,
                                        "http{0}://{1}/{2}",
                                        domain.IsSecure ? "s" : string.Empty,
                                        domain.Domain, _url);
            }
            _indexDomainPool = null;
        }

        /// <summary>
        /// Restores the initiator URL from the pool when the index is in range; the index is
        /// cleared either way.
        /// </summary>
        public void UpdateFromInitiatorPool(IList<string> listInitiatorPool) {
            if (!_indexInitiatorPool.HasValue) return;
            int listInitiatorCount = null != listInitiatorPool ? listInitiatorPool.Count : 0;
            int indexInitiator = _indexInitiatorPool.Value;
            if (0 <= indexInitiator && indexInitiator < listInitiatorCount) {
                _initiatorUrl = listInitiatorPool[indexInitiator];
            }
            _indexInitiatorPool = null;
        }

        /// <summary>
        /// Passes true to the base overload, whereas HarResponse passes false.
        /// </summary>
        public void AssignCookiesFromHeaders() {
            AssignCookiesFromHeaders(true);
        }
        #endregion Public Methods

    }
}
