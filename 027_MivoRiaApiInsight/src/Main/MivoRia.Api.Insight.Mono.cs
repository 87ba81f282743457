/*
 * Tracks insight data for one request. InsightRequestData turns the CPIQ header value, which is
 * either a plain integer of flags or a small JSON object, into request flags and an encrypt
 * switch. InsightModuleData holds that request data with a start time, a stopwatch and any custom
 * key/value pairs a handler adds. InsightResponseCustomData stores those pairs with trimmed,
 * length-capped keys and values. Request data and custom data both convert to and from JsonObject,
 * and both can be cloned, compared and filled with random values. InsightModuleData gets a request
 * through Clear, measures elapsed time on first read and keeps that value until the next Clear.
 */
namespace MivoRia.Api.Insight.Main
{
    using MivoRia.Api.Insight.Core;
    using System;
    using System.Collections.Generic;
    public class InsightModuleData
    {
        /// <summary>
        /// Number of milliseconds by which the stopwatch reading may exceed the wall-clock elapsed
        /// time before the wall-clock figure is used instead.
        /// </summary>
        private const double MaxHighToLowPrecisionMSecDifferenceTolerance = 25d;
        /// <summary>
        /// Wall-clock start, set together with the stopwatch in Clear, so ServerProcessingTimeMSec
        /// can check one timing against the other.
        /// </summary>
        private DateTime _startTimeUtc;
        private InsightRequestData _requestData;
        private InsightResponseCustomData _customData;

        private MivoRia.Api.Insight.Core.StopWatch _stopWatch = new MivoRia.Api.Insight.Core.StopWatch();
        /// <summary>
        /// Null means the current request has not been measured yet. It is filled on the first read
        /// of ServerProcessingTimeMSec and kept until Clear.
        /// </summary>
        private int? _serverProcessingTimeMSec;
        public InsightModuleData(InsightRequestData requestData)
        {
            // Delegating to Clear starts timing at once and rejects null request data.
            this.Clear(requestData);
        }

        /// <summary>
        /// Creates the custom store on first use and returns its Add result, which is false when a
        /// new key is refused because the store is full. A null or empty key throws
        /// ArgumentNullException from Add.
        /// </summary>
        public bool AddCustomData(string key,
            string value)
        {
            if (null == this._customData)
                this._customData = new InsightResponseCustomData();
            return this._customData.Add(key,
                value);
        }

        internal InsightResponseCustomData CustomData
        {
            get
            {
                var customData = this._customData;
                // Pairs are kept even without the Custom flag, but callers get null unless the
                // request asked for custom data.
                if (null != customData)
                    if (0 == (this._requestData.RequestFlags & InsightRequestFlags.Custom))
                        customData = null;
                return customData;
            }
        }

        internal bool Encrypt
        {
            get
            {
                return this._requestData.Encrypt;
            }
        }

        internal InsightRequestFlags RequestFlags
        {
            get
            {
                return this._requestData.RequestFlags;
            }
        }

        internal int? ServerProcessingTimeMSec
        {
            get
            {
                // Only the ServerProcessingTime flag triggers a measurement. Without it, the
                // cached value is returned, which is null right after Clear.
                if (0 < (this._requestData.RequestFlags & (InsightRequestFlags.ServerProcessingTime)))
                {
                    if (!this._serverProcessingTimeMSec.HasValue)
                    {
                        // Reading the property stops the stopwatch, so the first read fixes the
                        // duration. The code treats this reading as seconds, because it multiplies
                        // it by 1000 before comparing it with milliseconds.
                        double serverProcessingTimeMSec = this._stopWatch.Stop();
                        var utcNowDate = DateTime.UtcNow;
                        var clientTime = utcNowDate - this._startTimeUtc;
                        // Falls back to wall-clock seconds when the stopwatch is negative or ahead
                        // of the wall clock by more than 25 ms. For example, a stopwatch reading
                        // of 0.200 against 150 ms of wall clock gives 200 - 150 = 50, which is
                        // more than 25, so 0.150 is used.
                        if ((serverProcessingTimeMSec < 0)
                            || ((serverProcessingTimeMSec * 1000) - clientTime.TotalMilliseconds) > MaxHighToLowPrecisionMSecDifferenceTolerance)
                            serverProcessingTimeMSec = clientTime.TotalSeconds;
                        // Anything under 1 ms becomes 0. Longer times become whole milliseconds,
                        // capped at Int32.MaxValue before the cast so it cannot overflow. For
                        // example, 0.2507 becomes 250.
                        this._serverProcessingTimeMSec = (int)((0.001 <= serverProcessingTimeMSec) ? Math.Min(Int32.MaxValue,
                            serverProcessingTimeMSec * 1000) : 0);
                    }
                }
                return this._serverProcessingTimeMSec;
            }
        }

        /// <summary>
        /// Prepares the instance for a new request by restarting timing, replacing the request data
        /// and dropping the cached time and custom pairs, so one instance can be reused. A null
        /// argument throws before any field changes.
        /// </summary>
        internal void Clear(InsightRequestData requestData)
        {
            if (null == requestData)
                throw new ArgumentNullException("requestData");

            this._stopWatch.Start();
            this._startTimeUtc = DateTime.UtcNow;
            this._requestData = requestData;
            this._serverProcessingTimeMSec = null;
            this._customData = null;
        }
    }

    #region class InsightRequestData

    public class InsightRequestData :
         System.ICloneable,
         System.IEquatable<InsightRequestData>,
         IJsonReaderWriter,
         IRandomize
    {
        /// <summary>
        /// Bitmask of requested insight data. None (0) makes Parse return false.
        /// </summary>
        private InsightRequestFlags _requestFlags = 0;
        private bool _encrypt = false;
        public bool Encrypt
        {
            get
            {
                return this._encrypt;
            }
            set
            {
                this._encrypt = value;
            }
        }
        public InsightRequestFlags RequestFlags
        {
            get
            {
                return this._requestFlags;
            }
            set
            {
                this._requestFlags = value;
            }
        }

        #region constructors
        public InsightRequestData()
        { }

        public InsightRequestData(InsightRequestData copyFrom)
        {
            this._encrypt = copyFrom._encrypt;
            this._requestFlags = copyFrom._requestFlags;
        }
        #endregion // constructors

        #region interface IRandomize

        public const byte CurrentVersionValue = 1;
        public const string RandomizeVersionKey = "InsightRequestData.Version";
        public const string RandomizeEncryptKey = "InsightRequestData.Encrypt";
        public const string RandomizeRequestFlagsKey = "InsightRequestData.RequestFlags";

        private static readonly RandomizeParameter RandomizeVersion
            = new RandomizeParameter(RandomizeVersionKey,
                CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeEncrypt
            = new RandomizeParameter(RandomizeEncryptKey, 0, 0, 0, 0, 1);

        private static readonly RandomizeParameter RandomizeRequestFlags
            = new RandomizeParameter(RandomizeRequestFlagsKey,
                (Int64)InsightRequestFlags.ServerProcessingTime,
                (Int64)ushort.MaxValue
            );
        #endregion // interface IRandomize

        /// <summary>
        /// Passes this class's current version and version key to RandomizeUtility.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version,
                parameters,
                CurrentVersionValue,
                RandomizeVersionKey
             );
        }

        #region support methods
        /// <summary>
        /// Builds a complete CRLF-terminated header line. Flags 3 give "CPIQ: 3\r\n", and flags 3
        /// with encryption give "CPIQ: {"f":3,"e":1}\r\n"; the JSON form uses the same keys Read
        /// accepts, so Parse handles either form. The doubled braces in the format string produce
        /// literal braces.
        /// </summary>
        public static string CreateRequestHeaderString(InsightRequestFlags requestFlags,
            bool encrypt)
        {
            string requestString;
            if (!encrypt)
                requestString = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "{0}: {1}\r\n",
                    HttpRequestHeaderKey,
                    (int)requestFlags);
            else
                requestString = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "{0}: {{\"{1}\":{2},\"{3}\":1}}\r\n",
                    HttpRequestHeaderKey,
                    JsonKeyRequestFlags,
                    (int)requestFlags,
                    JsonKeyEncrypt);
            return requestString;
        }
        #endregion // support methods

        public const string HttpRequestHeaderKey = "CPIQ";
        private const string JsonKeyEncrypt = "e";
        private const string JsonKeyRequestFlags = "f";

        #region interface ICloneable
        public object Clone()
        {
            return new InsightRequestData(this);
        }
        #endregion // interface ICloneable

        #region System.Object overrides
        public override string ToString()
        {
            JsonObject writer;
            this.Write(out writer);
            return writer.ToString();
        }

        #endregion // System.Object overrides

        #region interface IJsonWriter
        /// <summary>
        /// Leaves out default values: flags of None and an encrypt of false are omitted, so a
        /// default instance writes an empty object. Flags are written as their integer value.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            IDictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
            if (InsightRequestFlags.None != this._requestFlags)
                dictionary[JsonKeyRequestFlags] = new JsonObject((int)this._requestFlags);
            if (this._encrypt)
                dictionary[JsonKeyEncrypt] = new JsonObject(this._encrypt ? 1 : 0);
            writer = new JsonObject(dictionary);
        }
        #endregion // interface IJsonWriter

        #region interface IJsonReader
        /// <summary>
        /// Starts from Clear, so a missing key keeps InsightUtility.DefaultRequestFlags or false
        /// rather than a value from an earlier read. Encrypt is true only for the integer 1.
        /// </summary>
        public void Read(JsonObject reader)
        {
            this.Clear();
            reader.ValidateDictionary();
            var dictionary = reader.DictionaryObject;
            JsonObject jsonObject;
            if (dictionary.TryGetValue(JsonKeyRequestFlags, out jsonObject))
                this._requestFlags = (InsightRequestFlags)jsonObject.IntegerObject;
            if (dictionary.TryGetValue(JsonKeyEncrypt, out jsonObject))
                this._encrypt = (1 == jsonObject.IntegerObject);
        }
        #endregion // interface IJsonReader

        #region interface IEquatable<InsightRequestData>
        public bool Equals(InsightRequestData other)
        {
            var equals = this._requestFlags.Equals(other._requestFlags)
                && this._encrypt.Equals(other._encrypt);
            return equals;
        }
        #endregion // interface IEquatable<InsightRequestData>

        #region interface IRandomize
        /// <summary>
        /// Each field is drawn through RandomizeUtility from its matching static parameter,
        /// together with the parameters the caller supplies.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            var version = RandomizeUtility.RandomByte(parameters,
                InsightRequestData.RandomizeVersion);
            this._requestFlags = (InsightRequestFlags)RandomizeUtility.RandomInt(parameters,
                InsightRequestData.RandomizeRequestFlags);
            this._encrypt = RandomizeUtility.RandomBoolean(parameters,
                RandomizeEncrypt);
        }
        #endregion // interface IRandomize

        #region extension
        /// <summary>
        /// Reads CPIQ from the WCF web context. A missing context, request or header collection
        /// passes null on, so the result depends on the RespondAll setting.
        /// </summary>
        public bool Parse(System.ServiceModel.Web.WebOperationContext context)
        {
            string value = null;
            if ((null != context)
                && (null != context.IncomingRequest)
                && (null != context.IncomingRequest.Headers))
                value = context.IncomingRequest.Headers[HttpRequestHeaderKey];
            return this.Parse(value);
        }
        /// <summary>
        /// Same as the overload above, for an ASP.NET request.
        /// </summary>
        public bool Parse(System.Web.HttpRequest request)
        {
            string value = null;
            if ((null != request)
                && (null != request.Headers))
                value = request.Headers[HttpRequestHeaderKey];
            return this.Parse(value);
        }
        /// <summary>
        /// Returns whether insight data should be produced for this request. Any problem in the
        /// header value leaves the defaults in place rather than throwing.
        /// </summary>
        public bool Parse(string value)
        {
            this.Clear();
            // With no header value, the decision falls to RespondAll, using the flags from
            // InsightUtility.DefaultRequestFlags.
            bool process = InsightUtility.RespondAll;
            if (!string.IsNullOrEmpty(value))
            {
                process = true;
                if (false != InsightUtility.AllowRequestFlagsOverride)
                    if (!string.IsNullOrEmpty(value))
                    {
                        int parsedRequestFlagsValue;
                        // An integer is tried first and JSON second. Malformed JSON is ignored,
                        // and whatever Read had set before failing is kept; because Read clears
                        // first, this is at least the defaults.
                        if (int.TryParse(value, out parsedRequestFlagsValue))
                            this._requestFlags = (InsightRequestFlags)parsedRequestFlagsValue;
                        else
                            try
                            {
                                var jsonReader = new JsonObject();
                                jsonReader.Parse(value);
                                this.Read(jsonReader);
                            }
                            catch (Exception)
                            { }
                    }
            }
            // A value of "0" leaves the flags at zero, so the result is false even though the
            // header was present. A value of "5" gives true, and when EncryptAll is set, encrypt
            // is turned on.
            if (false != process)
            {
                if (this._requestFlags == 0)
                    process = false;
                else if (false != InsightUtility.EncryptAll)
                    this._encrypt = true;
            }
            return process;
        }
        /// <summary>
        /// Resets to the configured default flags, which need not be None.
        /// </summary>
        public void Clear()
        {
            this._requestFlags = InsightUtility.DefaultRequestFlags;
            this._encrypt = false;
        }
        /// <summary>
        /// Adds the JSON form produced by Write, not the plain integer form. A null request throws.
        /// </summary>
        public void AppendRequestHeader(System.Web.HttpRequest request)
        {
            if (null == request)
                throw new ArgumentNullException("request");
            JsonObject writer;
            this.Write(out writer);
            request.Headers.Add(HttpRequestHeaderKey, writer.ToString());
        }
        #endregion // extension
    }

    #endregion // class InsightRequestData

    #region class InsightResponseCustomData

    public class InsightResponseCustomData :
        System.ICloneable,
        System.IEquatable<InsightResponseCustomData>,
        IJsonReaderWriter,
        IRandomize
    {
        /// <summary>
        /// Stores keys and values only after validation, so two raw keys that trim to the same text
        /// share one entry.
        /// </summary>
        private Dictionary<string, string> _dictionaryKeyValues = new Dictionary<string, string>();
        public byte Count
        {
            get
            {
                // The byte cast holds because Add caps entries at 32.
                return (byte)this._dictionaryKeyValues.Count;
            }
        }

        public string[] CustomKeys
        {
            get
            {
                // Returns null, not an empty array, when there are no pairs.
                string[] keys = null;
                if (0 < this.Count)
                    keys = System.Linq.Enumerable.ToArray(this._dictionaryKeyValues.Keys);
                return keys;
            }
        }

        #region constructors
        public InsightResponseCustomData()
        { }

        /// <summary>
        /// Copies the pairs into a dictionary of its own, so later adds to either instance do not
        /// affect the other.
        /// </summary>
        public InsightResponseCustomData(InsightResponseCustomData copyFrom)
        {
            foreach (var kvp in copyFrom._dictionaryKeyValues)
                this._dictionaryKeyValues[kvp.Key] = kvp.Value;
        }
        #endregion // constructors

        #region interface IRandomize

        public const byte CurrentVersionValue = 1;
        public const string RandomizeVersionKey = "InsightResponseCustomData.Version";
        public const string RandomizeCountKey = "InsightResponseCustomData.Count";
        public const string RandomizeCustomKeyKey = "InsightResponseCustomData.CustomKey";
        public const string RandomizeCustomValueKey = "InsightResponseCustomData.CustomValue";

        private static readonly RandomizeParameter RandomizeVersion
            = new RandomizeParameter(RandomizeVersionKey,
                CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeCount
            = new RandomizeParameter(RandomizeCountKey,
                1,
                5
            );

        private static readonly RandomizeParameter RandomizeCustomKey
            = new EnglishStringRandomizeParameter(RandomizeCustomKeyKey,
                RandomizeStringCase.Any,
                1,
                MaxKeyLength);

        private static readonly RandomizeParameter RandomizeCustomValue
            = new EnglishStringRandomizeParameter(RandomizeCustomValueKey,
                RandomizeStringCase.Any,
                1,
                MaxValueLength);

        #endregion // interface IRandomize

        #region limits
        /// <summary>
        /// Keys are cut to 32 characters and values to 255.
        /// </summary>
        private const int MaxKeyLength = 32;
        private const int MaxValueLength = 255;

        private const byte MaxItems = 32;
        #endregion // limits

        #region validators
        private static string ValidateKey(string key)
        {
            return ValidateString(key, MaxKeyLength);
        }
        private static string ValidateValue(string value)
        {
            return ValidateString(value, MaxValueLength);
        }
        /// <summary>
        /// Turns null into an empty string, trims it and then truncates it. For example, "  abc  "
        /// becomes "abc", and a 40-character key keeps its first 32 characters.
        /// </summary>
        private static string ValidateString(string data, int maxLength)
        {
            var validated = data ?? string.Empty;
            validated = validated.Trim();
            if (validated.Length > maxLength)
                validated = validated.Substring(0, maxLength);
            return validated;
        }
        #endregion // validators

        #region support methods
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version,
                parameters,
                CurrentVersionValue,
                RandomizeVersionKey
             );
        }
        #endregion // support methods

        #region interface ICloneable
        public object Clone()
        {
            return new InsightResponseCustomData(this);
        }
        #endregion // interface ICloneable

        #region System.Object overrides
        public override string ToString()
        {
            JsonObject writer;
            this.Write(out writer);
            return writer.ToString();
        }

        #endregion // System.Object overrides

        #region interface IJsonWriter
        /// <summary>
        /// An empty store writes JsonObject.Null rather than an empty object.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            IDictionary<string, JsonObject> dictionary =
                new Dictionary<string, JsonObject>();
            this.Write(dictionary);
            if (0 < dictionary.Count)
                writer = new JsonObject(dictionary);
            else
                writer = JsonObject.Null;
        }
        #endregion // interface IJsonWriter

        #region interface IJsonReader
        /// <summary>
        /// Clears first, then validates each key and string value. When several keys collapse to
        /// the same text after trimming, the last one read wins. A null dictionary leaves the store
        /// empty.
        /// </summary>
        public void Read(JsonObject reader)
        {
            this.Clear();
            var kvps = reader.DictionaryObject;
            if (null != kvps)
                if (0 < kvps.Count)
                {
                    string key;
                    string value;
                    foreach (var kvp in kvps)
                    {
                        key = ValidateKey(kvp.Key);
                        value = ValidateValue(kvp.Value.StringObject);
                        this._dictionaryKeyValues[key] = value;
                    }
                }
        }
        #endregion // interface IJsonReader

        #region interface IEquatable<InsightResponseCustomData>
        /// <summary>
        /// A null argument gives false. Otherwise the counts must match and every key must be found
        /// with an ordinally equal value; since keys are unique, this means both hold the same set
        /// of pairs. Two empty stores are equal.
        /// </summary>
        public bool Equals(InsightResponseCustomData other)
        {
            var equals = other != null && this.Count.Equals(other.Count);
            if (equals)
                if (0 < this.Count)
                {
                    string value;
                    foreach (var kvp in this._dictionaryKeyValues)
                    {
                        equals = other._dictionaryKeyValues.TryGetValue(kvp.Key,
                            out value)
                            && string.Equals(value,
                                kvp.Value,
                                StringComparison.Ordinal);
                        if (!equals)
                            break;
                    }
                }
            return equals;
        }
        #endregion // interface IEquatable<InsightResponseCustomData>

        #region interface IRandomize
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clears first and then adds the drawn number of random pairs. A key drawn twice
            // overwrites the first one, so the final Count can be lower than the number drawn.
            this.Clear();
            var version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            var count = RandomizeUtility.RandomByte(parameters, RandomizeCount);
            string key, value;
            for (byte index = 0;
                index < count;
                ++index)
            {
                key = ValidateKey(RandomizeUtility.RandomString(parameters, RandomizeCustomKey));
                value = ValidateValue(RandomizeUtility.RandomString(parameters, RandomizeCustomValue));
                this._dictionaryKeyValues[key] = value;
            }
        }
        #endregion // interface IRandomize

        #region account for .NET stub sorting
        /// <summary>
        /// Returns null for a null or empty key or an unknown key. Stored keys are trimmed, so an
        /// untrimmed key will not match.
        /// </summary>
        public string GetCustomValue(string key)
        {
            string value = null;
            if (!string.IsNullOrEmpty(key))
                this._dictionaryKeyValues.TryGetValue(key, out value);
            return value;
        }
        #endregion // account for .NET stub sorting

        #region extension
        internal void Clear()
        {
            this._dictionaryKeyValues.Clear();
        }
        internal bool Add(string key,
            string value)
        {
            // The key is checked before trimming, so a key made only of spaces passes here and is
            // stored as an empty string.
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");
            key = ValidateKey(key);
            value = ValidateValue(value);
            // A new key is accepted only while fewer than 32 entries are stored. A key that is
            // already present is always overwritten.
            var added = this._dictionaryKeyValues.Count < MaxKeyLength || this._dictionaryKeyValues.ContainsKey(key);
            if (added)
                this._dictionaryKeyValues[key] = value;
            return added;
        }
        /// <summary>
        /// Writes each pair into the caller's dictionary, replacing existing entries with the same
        /// key, so the pairs can be merged into a larger JSON object.
        /// </summary>
        internal void Write(IDictionary<string, JsonObject> dictionary)
        {
            foreach (var kvp in this._dictionaryKeyValues)
                dictionary[kvp.Key] = new JsonObject(kvp.Value);
        }
        #endregion // extension
    }
    #endregion // class InsightResponseCustomData
}
