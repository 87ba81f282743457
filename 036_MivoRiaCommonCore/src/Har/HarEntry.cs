/*
 * Models one HAR record: page reference, start time, duration, nested request, response, cache and
 * timing objects, server address, connection id and error text. Write emits full key names and
 * skips empty optional strings. Read accepts either abbreviated or full keys, prefers the
 * abbreviated one, and reads nested parts into the instances the entry already owns. Those four
 * nested instances are created with the entry and replaced only by non-null constructor arguments,
 * so Clear, Read and Randomize call into them without null checks. The pool methods and cookie
 * assignment pass straight through to the request and response.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MivoRia.Common.Core.Har
{
    public class HarEntry : IEquatable<HarEntry>, IJsonReaderWriter, IRandomize
    {
        // --------------------------------------------------
        // public members
        //
        // --------------------------------------------------
        public const string RandomizeConnectionKey = "HarEntryData.Connection";

        public const string RandomizeErrorKey = "HarEntryData.Error";

        public const string RandomizeIsRootKey = "HarEntryData.IsRoot";

        public const string RandomizePageRefKey = "HarEntryData.PageRef";

        public const string RandomizeServerIPAddressKey = "HarEntryData.ServerIPAddress";

        public const string RandomizeStartedDateTimeKey = "HarEntryData.StartedDateTime";

        public const string RandomizeTimeKey = "HarEntryData.Time";

        /// <summary>
        /// IsErrorAbort matches this as a case-insensitive substring rather than as a whole value.
        /// </summary>
        public const string ErrorAborted = "aborted";

        // "net::err_address_unreachable";
        public const string ErrorAddressUnreachable = "net::err_address_unreachable";

        /// <summary>
        /// Holds lower-case texts only. IsErrorDns lower-cases the entry's error before the lookup
        /// because the set uses the default, case-sensitive string comparer.
        /// </summary>
        public static readonly HashSet<string> ErrorDnsCollection
            = new HashSet<string>()
            {
                "net::err_name_not_resolved",
                "net::err_name_resolution_failed",
                "net::err_host_resolver_queue_too_large",
                "net::err_dns_malformed_response",
                "net::err_dns_server_failed",
                "net::err_dns_timed_out",
                "net::err_dns_cache_miss",
                "net::err_dns_search_empty",
                "net::err_dns_sort_error",
            };
        public const string ErrorConnection = "net::err_connection";

        public const string ErrorConnectionTimeout = "connection_timed_out";

        /// <summary>
        /// The members are compile-time constants declared below, so their values are available
        /// here despite the declaration order. Lookup works as for ErrorDnsCollection, by exact
        /// lower-cased text.
        /// </summary>
        public static readonly HashSet<string> ErrorSslCollection
            = new HashSet<string>()
            {
                ErrorInsecureResponse,
                ErrorCertCommonNameInvalid,
                ErrorSslProtocolError,
                ErrorCertAuthorityInvalid,
                ErrorCertDateInvalid,
                ErrorSslVersionInterference,
            };
        public const string ErrorInsecureResponse = "net::err_insecure_response";

        public const string ErrorCertCommonNameInvalid = "net::err_cert_common_name_invalid";

        public const string ErrorSslProtocolError = "net::err_ssl_protocol_error";
        public const string ErrorCertAuthorityInvalid = "net::err_cert_authority_invalid";

        public const string ErrorCertDateInvalid = "net::err_cert_date_invalid";

        public const string ErrorSslVersionInterference = "net::ssl_version_interference";

        public const string ErrorTimeout = "timeout";

        public const string ErrorTimeoutChromium = "net::err_timed_out";

        public HarCacheContainer Cache
        {
            get
            {
                return _cache;
            }
        }

        public string Connection
        {
            get
            {
                return _connection;
            }
            set
            {
                _connection = value;
            }
        }

        public string Error
        {
            get
            {
                return _error;
            }
            set
            {
                _error = value;
            }
        }

        public bool IsErrorAbort
        {
            get
            {
                // True when the error contains 'aborted' anywhere, ignoring case, so
                // 'net::ERR_ABORTED' counts as well as a bare 'aborted'.
                return (null != _error) && (0 <= _error.IndexOf(ErrorAborted,
                    0, StringComparison.OrdinalIgnoreCase));
            }
        }

        public bool IsErrorConnection
        {
            get
            {
                // This is a prefix match, so both 'net::err_connection_refused' and
                // 'net::err_connection_reset' start with ErrorConnection. The unreachable-address
                // error needs an exact, case-insensitive match instead.
                return (null != _error) && (_error.StartsWith(ErrorConnection,
                    StringComparison.OrdinalIgnoreCase)
                    || string.Equals(_error, ErrorAddressUnreachable,
                        StringComparison.OrdinalIgnoreCase));
            }
        }

        public bool IsErrorDns
        {
            get
            {
                // Exact membership after lower-casing: 'NET::ERR_DNS_TIMED_OUT' matches, but a
                // longer text that merely begins with a listed value does not.
                return (null != _error) && ErrorDnsCollection.Contains(
                    _error.ToLowerInvariant());
            }
        }

        public bool IsErrorSsl
        {
            get
            {
                return (null != _error) && ErrorSslCollection.Contains(
                    _error.ToLowerInvariant());
            }
        }

        public bool IsErrorTimeout
        {
            get
            {
                // The plain 'timeout' text and the Chromium 'net::err_timed_out' text are told
                // apart here and in IsErrorChromiumTimeout; neither property accepts the other's
                // value.
                return (null != _error) && string.Equals(_error, ErrorTimeout,
                    StringComparison.OrdinalIgnoreCase);
            }
        }

        public bool IsErrorChromiumTimeout
        {
            get
            {
                return (null != _error) && string.Equals(_error, ErrorTimeoutChromium,
                    StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Keeps the object last passed to Read. Clear does not reset it, so it survives Clear and
        /// Randomize until the next Read.
        /// </summary>
        public JsonObject JsonReader
        {
            get
            {
                return _jsonReader;
            }
        }

        public bool IsRoot
        {
            get
            {
                return _isRoot;
            }
            set
            {
                _isRoot = value;
            }
        }

        public string PageRef
        {
            get
            {
                return _pageRef;
            }
            set
            {
                _pageRef = value;
            }
        }

        public HarRequest Request
        {
            get
            {
                return _request;
            }
        }

        public HarResponse Response
        {
            get
            {
                return _response;
            }
        }

        public string ServerIPAddress
        {
            get
            {
                return _serverIPAddress;
            }
            set
            {
                _serverIPAddress = value;
            }
        }

        public DateTime StartedDateTime
        {
            get
            {
                return _startedDateTime;
            }
            set
            {
                _startedDateTime = value;
            }
        }

        public int Time
        {
            get
            {
                return _time;
            }
            set
            {
                _time = value;
            }
        }

        public HarTimings Timings
        {
            get
            {
                return _timings;
            }
        }

        /// <summary>
        /// This and the following time accessors forward to the timings object and fall back to 0
        /// if it is absent.
        /// </summary>
        public int BlockedTimeMSec
        {
            get
            {
                return _timings?.BlockedTimeMSec ?? 0;
            }
        }

        public int ConnectTimeMSec
        {
            get
            {
                return _timings?.ConnectTimeMSec ?? 0;
            }
        }

        public int DnsTimeMSec
        {
            get
            {
                return _timings?.DnsTimeMSec ?? 0;
            }
        }

        public int ReceiveTimeMSec
        {
            get
            {
                return _timings?.ReceiveTimeMSec ?? 0;
            }
        }

        public int SendTimeMSec
        {
            get
            {
                return _timings?.SendTimeMSec ?? 0;
            }
        }

        public int SslTimeMSec
        {
            get
            {
                return _timings?.SslTimeMSec ?? 0;
            }
        }

        public int WaitTimeMSec
        {
            get
            {
                return _timings?.WaitTimeMSec ?? 0;
            }
        }

        public int TotalTimeMSec
        {
            get
            {
                return _timings?.TotalTimeMSec ?? 0;
            }
        }

        // constructors
        public HarEntry()
        { }

        /// <summary>
        /// IsRoot is not a parameter, so it stays false. A null request, response, cache or timings
        /// argument keeps the empty instance from the field initializer, so those members never
        /// become null.
        /// </summary>
        public HarEntry(string pageRef, DateTime startedDateTime,
            int time, HarRequest request, HarResponse response, HarCacheContainer cache,
            HarTimings timings, string serverIPAddress, string connection, string error)
        {
            this.PageRef = pageRef;
            _startedDateTime = startedDateTime;
            _time = time;

            if (null != request)
                _request = request;
            if (null != response)
                _response = response;
            if (null != cache)
                _cache = cache;
            if (null != timings)
                _timings = timings;

            this.ServerIPAddress = serverIPAddress;
            this.Connection = connection;
            this.Error = error;
        }

        // IJsonWriter
        public void Write(out JsonObject writer)
        {
            // One variable receives the output of each nested Write in turn; each result is stored
            // in the dictionary before the variable is overwritten.
            JsonObject dataWriter;
            var jsonParent = new Dictionary<string, JsonObject>(5);
            writer = new JsonObject(jsonParent);

            // Null or empty strings are left out here and for the server address, connection and
            // error below, so an empty value reads back as null rather than as an empty string.
            if (!string.IsNullOrEmpty(_pageRef))
                jsonParent[JsonKeyPageRef] = new JsonObject(_pageRef);
            // The round-trip 'o' format keeps fractional seconds and zone information, e.g. a UTC
            // value prints as 2013-06-09T21:44:09.2760000Z, and Read parses that form again.
            jsonParent[JsonKeyStartedDateTime]
                = new JsonObject(_startedDateTime.ToString("o",
                    CultureInfo.InvariantCulture));
            jsonParent[JsonKeyTime] = new JsonObject(_time);
            // The root key is written only when the flag is true, as the integer 1, so a missing
            // key reads back as false.
            if (_isRoot)
                jsonParent[JsonKeyIsRoot] = new JsonObject(1);

            // Nested parts are written under full key names only; Read also accepts the short keys
            // 'rq', 'rs' and 'ti' for request, response and timings.
            if (null != _request)
            {
                _request.Write(out dataWriter);
                jsonParent["request"] = dataWriter;
            }
            if (null != _response)
            {
                _response.Write(out dataWriter);
                jsonParent["response"] = dataWriter;
            }

            if (null != _cache)
            {
                _cache.Write(out dataWriter);
                jsonParent["cache"] = dataWriter;
            }

            if (null != _timings)
            {
                _timings.Write(out dataWriter);
                jsonParent["timings"] = dataWriter;
            }

            if (!string.IsNullOrEmpty(_serverIPAddress))
                jsonParent[JsonKeyServerIPAddress] = new JsonObject(_serverIPAddress);
            if (!string.IsNullOrEmpty(_connection))
                jsonParent[JsonKeyConnection] = new JsonObject(_connection);
            if (!string.IsNullOrEmpty(_error))
                jsonParent[JsonKeyError] = new JsonObject(_error);
        }

        // IJsonReader
        public void Read(JsonObject reader)
        {
            Clear();
            _jsonReader = reader;

            JsonObject dataReader;
            // A reader that holds no dictionary leaves every field at its cleared value.
            var jsonParent = reader.DictionaryObject;
            if (null != jsonParent)
            {
                // Only the integer 1 sets IsRoot; any other value leaves it false.
                if (jsonParent.TryGetValue(JsonKeyIsRoot, out dataReader)
                    && (1L == dataReader.IntegerObject))
                    _isRoot = true;
                if (jsonParent.TryGetValue(JsonKeyPageRef, out dataReader))
                    this.PageRef = dataReader.StringObject;
                // The || short-circuits, so when both the short and the full key exist the short
                // one wins and the full one is never read. The same rule applies to every paired
                // lookup below.
                if (jsonParent.TryGetValue(JsonKeyStartedDateTimeAbbreviated, out dataReader)
                    || jsonParent.TryGetValue(JsonKeyStartedDateTime, out dataReader))
                {
                    // The parse result is ignored; on failure TryParse writes DateTime.MinValue,
                    // which is also the cleared value. AdjustToUniversal converts a time with an
                    // offset to UTC, e.g. 2009-07-24T19:20:30+01:00 becomes 18:20:30 UTC.
                    DateTime.TryParse(dataReader.StringObject,
                        CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal,
                        out _startedDateTime);
                }
                if (jsonParent.TryGetValue(JsonKeyTimeAbbreviated, out dataReader)
                    || jsonParent.TryGetValue(JsonKeyTime, out dataReader))
                {
                    // The JSON integer is narrowed to int with a plain cast.
                    _time = (int)dataReader.IntegerObject;
                }

                if (jsonParent.TryGetValue("rq", out dataReader)
            || jsonParent.TryGetValue("request", out dataReader))
                {
                    // Reads into the existing request instance, which Clear has just emptied,
                    // rather than creating a new one; response, cache and timings below follow the
                    // same pattern.
                    _request.Read(dataReader);
                }
                if (jsonParent.TryGetValue("rs", out dataReader)
                    || jsonParent.TryGetValue("response", out dataReader))
                {
                    _response.Read(dataReader);
                }

                if (jsonParent.TryGetValue("cache", out dataReader))
                    _cache.Read(dataReader);
                if (jsonParent.TryGetValue("ti", out dataReader)
                    || jsonParent.TryGetValue("timings", out dataReader))
                {
                    _timings.Read(dataReader);
                }
                if (jsonParent.TryGetValue(JsonKeyServerIPAddressAbbreviated, out dataReader)
                    || jsonParent.TryGetValue(JsonKeyServerIPAddress, out dataReader))
                {
                    _serverIPAddress = dataReader.StringObject;
                }
                // 'c' and 'e' are the same texts as JsonKeyConnectionAbbreviated and
                // JsonKeyErrorAbbreviated.
                if (jsonParent.TryGetValue("c", out dataReader)
                    || jsonParent.TryGetValue(JsonKeyConnection, out dataReader))
                {
                    _connection = dataReader.StringObject;
                }
                if (jsonParent.TryGetValue("e", out dataReader)
                    || jsonParent.TryGetValue(JsonKeyError, out dataReader))
                {
                    _error = dataReader.StringObject;
                }
            }
        }

        // IEquatable
        public bool Equals(HarEntry other)
        {
            // other must not be null. Nested parts are compared through ObjectUtility.Equals and
            // strings ordinally. DateTime.Equals compares ticks only, so two start times with
            // equal ticks but different Kind count as equal. JsonReader takes no part in the
            // comparison.
            bool isEquals =
                string.Equals(_pageRef, other._pageRef)
                && _startedDateTime.Equals(other._startedDateTime)
                && _time.Equals(other._time)
                && ObjectUtility.Equals<HarRequest>(_request, other._request)
                && ObjectUtility.Equals<HarResponse>(_response, other._response)
                && ObjectUtility.Equals<HarCacheContainer>(_cache, other._cache)
                && ObjectUtility.Equals<HarTimings>(_timings, other._timings)
                && string.Equals(_serverIPAddress, other._serverIPAddress)
                && string.Equals(_connection, other._connection)
                && string.Equals(_error, other._error)
                && _isRoot.Equals(other._isRoot);

            return isEquals;
        }

        // IRandomize
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Every field is redrawn, and the nested parts receive the same parameters dictionary
            // as this entry.
            Clear();

            _isRoot = RandomizeUtility.RandomBoolean(parameters, RandomizeIsRoot);
            this.PageRef = RandomizeUtility.RandomString(parameters, RandomizePageRef);

            _startedDateTime = RandomizeUtility.RandomDateTime(parameters, RandomizeStartedDateTime);
            _time = RandomizeUtility.RandomInt(parameters, RandomizeTime);

            _request.Randomize(parameters);
            _response.Randomize(parameters);
            _cache.Randomize(parameters);
            _timings.Randomize(parameters);

            this.ServerIPAddress = RandomizeUtility.RandomString(parameters, RandomizeServerIPAddress);
            // The connection id is drawn as an integer and formatted with the invariant culture,
            // so 1234 becomes '1234' with no group separator.
            this.Connection = RandomizeUtility.RandomInt(parameters,
                RandomizeConnection).ToString(CultureInfo.InvariantCulture);
            this.Error = RandomizeUtility.RandomString(parameters, RandomizeError);
        }

        /// <summary>
        /// Resets the scalar fields to their initializer values and empties the nested parts in
        /// place. The nested instances are kept, not replaced, and JsonReader is left unchanged.
        /// </summary>
        public void Clear()
        {
            _isRoot = false;
            this.PageRef = null;

            _startedDateTime = DateTime.MinValue;
            _time = 0;

            _request.Clear();
            _response.Clear();
            _cache.Clear();
            _timings.Clear();

            this.ServerIPAddress = null;
            this.Connection = null;
            this.Error = null;
        }

        /// <summary>
        /// All three conversions to a pool, and the three from a pool below, act only on the
        /// request; the response, cache and timings are untouched.
        /// </summary>
        public void UpdateToDomainPool(IDictionary<HarDomain, int> dictionaryDomainToIndex,
            IList<HarDomain> listDomainPool)
        {
            _request.UpdateToDomainPool(dictionaryDomainToIndex, listDomainPool);
        }

        public void UpdateToHeaderPool(IDictionary<string, int> dictionaryHeaderToIndex,
            IList<string> listHeaderPool)
        {
            _request.UpdateToHeaderPool(dictionaryHeaderToIndex, listHeaderPool);
            // Only the request's headers go into the pool; the response is just flagged through
            // UseHeaderInfo.
            _response.UseHeaderInfo = true;
        }

        public void UpdateToInitiatorPool(IDictionary<string, int> dictionaryInitiatorToIndex,
            IList<string> listInitiatorPool)
        {
            _request.UpdateToInitiatorPool(dictionaryInitiatorToIndex, listInitiatorPool);
        }

        public void UpdateFromDomainPool(IList<HarDomain> listDomainPool)
        {
            _request.UpdateFromDomainPool(listDomainPool);
        }

        public void UpdateFromHeaderPool(IList<string> listHeaderPool)
        {
            _request.UpdateFromHeaderPool(listHeaderPool);
        }

        public void UpdateFromInitiatorPool(IList<string> listInitiatorPool)
        {
            _request.UpdateFromInitiatorPool(listInitiatorPool);
        }

        public void AssignCookiesFromHeaders()
        {
            _request.AssignCookiesFromHeaders();
            _response.AssignCookiesFromHeaders();
        }

        // --------------------------------------------------
        // private members
        //
        // --------------------------------------------------

        // FIELDS ////////

        private bool _isRoot = false;

        private string _pageRef = null;

        private string _error = null;

        // one of the supported date/time formats:
        //
        // - 2009-07-24T19:20:30Z
        // - 2009-07-24T19:20:30+01:00
        // - 2009-07-24T19:20:30.45+01:00
        // - 2013-06-09T21:44:09.276[fraction seconds]-04:00

        private DateTime _startedDateTime = DateTime.MinValue;

        private int _time = 0;

        /// <summary>
        /// Created once with the entry; the constructor keeps these four when given null, so the
        /// rest of the class can use them without null checks.
        /// </summary>
        private HarRequest _request = new HarRequest();

        private HarResponse _response = new HarResponse();

        private HarCacheContainer _cache = new HarCacheContainer();

        private HarTimings _timings = new HarTimings();

        private JsonObject _jsonReader = null;

        private string _connection = null;

        private string _serverIPAddress = null;

        // RANDOMIZE PARAMETERS ////////

        private static readonly RandomizeParameter RandomizeConnection
            = new RandomizeParameter(RandomizeConnectionKey, 100L, 9999L);

        /// <summary>
        /// Candidate lists may repeat values. Here nine of ten candidates are 0 and one is 1, and
        /// below 'page_0' fills four of six slots; how one value is picked from a list is left to
        /// RandomizeUtility.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsRoot
            = new RandomizeParameter(RandomizeIsRootKey, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1);

        private static readonly RandomizeParameter RandomizePageRef
            = new RandomizeParameter(RandomizePageRefKey,
                "page_0", "page_0", "page_0", "page_0", "page_1", "page_2");

        private static readonly RandomizeParameter RandomizeServerIPAddress
            = new RandomizeParameter(RandomizeServerIPAddressKey,
                "192.168.1.1", "11.22.33.44", "20.30.40.50", "99.88.77.66", "55.44.33.22");

        private static readonly RandomizeParameter RandomizeStartedDateTime
            = new RandomizeParameter(RandomizeStartedDateTimeKey, 0L, 100L);

        private static readonly RandomizeParameter RandomizeTime
            = new RandomizeParameter(RandomizeTimeKey, 100L, 9999L);

        /// <summary>
        /// Four of the five candidates are null, so a randomized entry either has no error or
        /// carries ErrorTimeout, which IsErrorTimeout recognises.
        /// </summary>
        private static readonly RandomizeParameter RandomizeError
            = new RandomizeParameter(RandomizeErrorKey, null, null, null, null, ErrorTimeout);

        // JSON Keys
        internal const string JsonKeyConnection = "connection";
        /// <summary>
        /// Read accepts the short keys; Write always uses the full names. Read also spells some
        /// short keys as string literals rather than through these constants.
        /// </summary>
        internal const string JsonKeyConnectionAbbreviated = "c";
        internal const string JsonKeyError = "error";
        internal const string JsonKeyErrorAbbreviated = "e";
        internal const string JsonKeyIsRoot = "root";
        internal const string JsonKeyPageRef = "pageref";
        internal const string JsonKeyServerIPAddress = "serverIPAddress";
        internal const string JsonKeyServerIPAddressAbbreviated = "ip";
        internal const string JsonKeyStartedDateTime = "startedDateTime";
        internal const string JsonKeyStartedDateTimeAbbreviated = "st";
        internal const string JsonKeyTime = "time";
        internal const string JsonKeyTimeAbbreviated = "tm";
    }
}
