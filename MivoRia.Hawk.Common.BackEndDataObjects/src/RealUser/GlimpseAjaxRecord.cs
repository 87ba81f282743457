/*
 * Holds one AJAX request measurement for a page URL: DNS, connect, SSL, wait, load and duration
 * times, bytes sent and received, a request counter, a flags byte, and the URL with its hash.
 * Records are filled from a JSON dictionary, from a version-gated binary stream, or at random for
 * tests. JSON timings are validated against the request counter, so the counter must be read
 * first. Records can be summed with Aggregate. The report methods then divide those sums by
 * RequestCounter to get per-request values. Dimension keys that are not the site are passed to the
 * parent details record's web record.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public class GlimpseAjaxRecord : BaseVersionedData, ICloneable, IComparable<GlimpseAjaxRecord>, IEquatable<GlimpseAjaxRecord>, IInvalidInput, IJsonReaderWriter, IKey, IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered
    {
        /// <summary>
        /// True only when a non-zero hash and a non-empty URL text are both present. A record with
        /// hash 0 (the ReservedOtherUrlHash value) reports false even if it has text.
        /// </summary>
        public bool HasUrlData
        {
            get { return 0 < _pageUrlHashDJB2 && !String.IsNullOrEmpty(_pageUrl); }
        }

        #region fields
        /// <summary>
        /// Backed by the 0x02 bit of _bitFlags, so it travels inside the single flags byte of the
        /// binary form.
        /// </summary>
        public bool IsOtherRecord
        {
            get { return GetFlags(Flags.IsOtherRecord); }
            set { SetFlags(Flags.IsOtherRecord, value); }
        }

        /// <summary>
        /// Backed by the 0x04 bit. Version 3 streams carry it only inside the flags byte, while
        /// older versions also write it as a separate boolean that Read applies over the flags
        /// byte.
        /// </summary>
        public bool IsSsl
        {
            get { return GetFlags(Flags.IsSsl); }
            set { SetFlags(Flags.IsSsl, value); }
        }

        /// <summary>
        /// Read-only outside the class. The value changes only through JSON or binary reads,
        /// Aggregate, Randomize and Clear.
        /// </summary>
        public int? BytesReceived
        {
            get { return _bytesReceived; }
        }

        public int? BytesSent
        {
            get { return _bytesSent; }
        }

        public int? DnsTimeMSec
        {
            get { return _dnsTimeMSec; }
            set { _dnsTimeMSec = value; }
        }

        public int? ConnectTimeMSec
        {
            get { return _connectTimeMSec; }
            set { _connectTimeMSec = value; }
        }

        /// <summary>
        /// Null only when both connect and SSL times are null; otherwise a missing part counts as
        /// 0. Example: connect 40 and SSL null gives 40; connect 30 and SSL 20 gives 50.
        /// </summary>
        public int? FullConnectTimeMSec
        {
            get
            {
                return _connectTimeMSec == null && _sslTimeMSec == null ? (int?)null : (_connectTimeMSec ?? 0) + (_sslTimeMSec ?? 0);
            }
        }

        public int? LoadTimeMSec
        {
            get { return _loadTimeMSec; }
            set { _loadTimeMSec = value; }
        }

        public string PageUrl
        {
            get { return _pageUrl; }
            set { SetPageUrl(value); }
        }

        /// <summary>
        /// The getter never returns less than 1, so the per-request divisions in the report methods
        /// cannot divide by zero. The raw field may still be 0, and IsEmpty and CompareTo look at
        /// the raw field.
        /// </summary>
        public ushort RequestCounter
        {
            get { return Math.Max((ushort)1, _requestCounter); }
            set { _requestCounter = value; }
        }

        /// <summary>
        /// Sums every phase that has a value, including SSL and duration, and returns 0 rather than
        /// null when none are set. Example: DNS 10, connect 20, wait 100 and load 50 with the
        /// others null gives 180.
        /// </summary>
        public int ResponseTimeMSec
        {
            get
            {
                int totalTime = 0;
                if (_dnsTimeMSec != null)
                    totalTime += _dnsTimeMSec.GetValueOrDefault();
                if (_connectTimeMSec != null)
                    totalTime += _connectTimeMSec.GetValueOrDefault();
                if (_sslTimeMSec != null)
                    totalTime += _sslTimeMSec.GetValueOrDefault();
                if (_waitTimeMSec != null)
                    totalTime += _waitTimeMSec.GetValueOrDefault();
                if (_loadTimeMSec != null)
                    totalTime += _loadTimeMSec.GetValueOrDefault();
                if (_durationTimeMSec != null)
                    totalTime += _durationTimeMSec.GetValueOrDefault();
                return totalTime;
            }
        }

        public int? SslTimeMSec
        {
            get { return _sslTimeMSec; }
            set { _sslTimeMSec = value; }
        }

        /// <summary>
        /// When set, the binary form writes the URL text after the hash, Equals compares the URL
        /// text, and PrepareForCache keeps the text.
        /// </summary>
        public bool StoreUrl
        {
            get { return GetFlags(Flags.StoreUrl); }
            set { SetFlags(Flags.StoreUrl, value); }
        }

        public int? WaitTimeMSec
        {
            get { return _waitTimeMSec; }
            set { _waitTimeMSec = value; }
        }

        /// <summary>
        /// Normally computed by SetPageUrl. Assigning it here does not touch _pageUrl, so the two
        /// can drift apart.
        /// </summary>
        public ulong UrlHashDJB2
        {
            get { return _pageUrlHashDJB2; }
            set { _pageUrlHashDJB2 = value; }
        }
        #endregion fields

        #region Parameters

        public static readonly RandomizeParameter RandomizeProductId = new RandomizeParameter(RandomizeProductIdKey, 1, 300);
        public static readonly RandomizeParameter RandomizeProductType = new RandomizeParameter(RandomizeProductTypeKey, 1, 10);
        public static readonly RandomizeParameter RandomizeProviderId = new RandomizeParameter(RandomizeProviderIdKey, 1, 200);
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// 7 is the value with all three Flags bits set.
        /// </summary>
        private static readonly RandomizeParameter RandomizeBitFlags = new RandomizeParameter(RandomizeBitFlagsKey, 0, 7);
        private static readonly RandomizeParameter RandomizeBytesReceived = new RandomizeParameter(RandomizeBytesReceivedKey, 0, 3000);
        private static readonly RandomizeParameter RandomizeBytesSent = new RandomizeParameter(RandomizeBytesSentKey, 0, 3000);
        private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(RandomizeDnsTimeMSecKey, 1, 2000);
        private static readonly RandomizeParameter RandomizeDurationTimeMSec = new RandomizeParameter(RandomizeDurationTimeMSecKey, 1, 5000);
        private static readonly RandomizeParameter RandomizeFullConnectTimeMSec = new RandomizeParameter(RandomizeConnectTimeMSecKey, 1, 2000);
        private static readonly RandomizeParameter RandomizeIsSsl = new RandomizeParameter(RandomizeIsSslKey, 0, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizePageUrlHost = new EnglishStringRandomizeParameter(RandomizePageUrlHostKey, RandomizeStringCase.Lower, 8, 16);
        private static readonly RandomizeParameter RandomizePageUrlPath = new EnglishStringRandomizeParameter(RandomizePageUrlPathKey, RandomizeStringCase.Lower, 8, 16);
        private static readonly RandomizeParameter RandomizeLoadTimeMSec = new RandomizeParameter(RandomizeLoadTimeMSecKey, 1, 2000);
        private static readonly RandomizeParameter RandomizeRequestCounter = new RandomizeParameter(RandomizeRequestCounterKey, 1, 10);
        private static readonly RandomizeParameter RandomizeSslTimeMSec = new RandomizeParameter(RandomizeSslTimeMSecKey, 1, 2000);
        private static readonly RandomizeParameter RandomizeWaitTimeMSec = new RandomizeParameter(RandomizeWaitTimeMSecKey, 1, 2000);

        #endregion Parameters

        /// <summary>
        /// Stored as a single byte in the binary form, so the values must stay within one byte.
        /// </summary>
        [Flags]
        public enum Flags
        {
            None = 0x00,
            StoreUrl = 0x01,
            IsOtherRecord = 0x02,
            IsSsl = 0x04
        }

        /// <summary>
        /// Delegates to RandomizeUtility, supplying this class's current version and its version
        /// parameter key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Timing and size fields hold totals over _requestCounter requests. Aggregate adds to
        /// them, and the report methods divide them by RequestCounter.
        /// </summary>
        private int? _dnsTimeMSec;
        private int? _durationTimeMSec;
        private int? _connectTimeMSec;
        /// <summary>
        /// Raw count of requests folded into this record; 0 marks an empty record.
        /// </summary>
        private ushort _requestCounter;
        private int? _loadTimeMSec;
        private int? _waitTimeMSec;
        private int? _bytesReceived;
        private int? _bytesSent;
        /// <summary>
        /// 0 means no usable URL hash. Both binary Write and Read skip the URL text in that case.
        /// </summary>
        private ulong _pageUrlHashDJB2;
        private Flags _bitFlags;
        /// <summary>
        /// Set by ReadDictionary and copied by the copy constructor. While either side of Equals
        /// carries it, the base, flags and URL comparisons are skipped.
        /// </summary>
        private bool _readFromJson;
        private string _pageUrl;
        private int? _sslTimeMSec;
        /// <summary>
        /// Raw URL as passed to SetPageUrl, before preparation. Neither the copy constructor nor
        /// either serializer carries it.
        /// </summary>
        private string _referrer;
        /// <summary>
        /// Owning details record, used to resolve non-site dimension keys and the registered
        /// dimensions list.
        /// </summary>
        private GlimpseDetailsRecord _parent;

        #region constructors

        public GlimpseAjaxRecord()
        {
        }

        /// <summary>
        /// Copies the base data and every measured value. The copy starts with a null _referrer and
        /// _parent, so a clone is detached from its owner.
        /// </summary>
        public GlimpseAjaxRecord(GlimpseAjaxRecord copyFrom): base(copyFrom)
        {
            _bitFlags = copyFrom._bitFlags;
            _pageUrl = copyFrom._pageUrl;
            _pageUrlHashDJB2 = copyFrom._pageUrlHashDJB2;

            _requestCounter = copyFrom._requestCounter;
            _dnsTimeMSec = copyFrom._dnsTimeMSec;
            _connectTimeMSec = copyFrom._connectTimeMSec;
            _waitTimeMSec = copyFrom._waitTimeMSec;
            _loadTimeMSec = copyFrom._loadTimeMSec;
            _durationTimeMSec = copyFrom._durationTimeMSec;
            _readFromJson = copyFrom._readFromJson;

            _bytesReceived = copyFrom._bytesReceived;
            _bytesSent = copyFrom._bytesSent;
            _sslTimeMSec = copyFrom._sslTimeMSec;
        }

        /// <summary>
        /// Reads only the measurements. The URL path key is handled by TryCreate or
        /// Read(JsonObject), which set the URL through SetPageUrl.
        /// </summary>
        public GlimpseAjaxRecord(IDictionary<string, JsonObject> dictionary)
        {
            ReadDictionary(dictionary);
        }

        public static bool TryCreate(
            IDictionary<string, JsonObject> dictionary,
            string baseUrl,
            FeederGlimpseSite site,
            out GlimpseAjaxRecord ajaxRecord)
        {
            ajaxRecord = null;
            JsonObject pathJsonObject;
            if (!dictionary.TryGetValue(JsonKeyUrlPath, out pathJsonObject))
            {
                return false;
            }

            ajaxRecord = new GlimpseAjaxRecord(dictionary);
            ajaxRecord.SetPageUrl(baseUrl + pathJsonObject.StringObject, site);
            return true;
        }

        #endregion constructors

        /// <summary>
        /// Adds the other record's counter. Each nullable field changes only when the other record
        /// has a value, and a null on this side counts as 0. Example: this DNS null and other 15
        /// gives 15; this 10 and other null keeps 10. Flags, URL and hash keep this record's
        /// values.
        /// </summary>
        public void Aggregate(GlimpseAjaxRecord other)
        {
            _requestCounter += other._requestCounter;
            if (other._dnsTimeMSec != null)
                _dnsTimeMSec = _dnsTimeMSec.GetValueOrDefault() + other._dnsTimeMSec.Value;
            if (other._durationTimeMSec != null)
                _durationTimeMSec = _durationTimeMSec.GetValueOrDefault() + other._durationTimeMSec.Value;
            if (other._connectTimeMSec != null)
                _connectTimeMSec = _connectTimeMSec.GetValueOrDefault() + other._connectTimeMSec.Value;
            if (other._waitTimeMSec != null)
                _waitTimeMSec = _waitTimeMSec.GetValueOrDefault() + other._waitTimeMSec.Value;
            if (other._loadTimeMSec != null)
                _loadTimeMSec = _loadTimeMSec.GetValueOrDefault() + other._loadTimeMSec.Value;
            if (other._bytesReceived != null)
                _bytesReceived = _bytesReceived.GetValueOrDefault() + other._bytesReceived.Value;
            if (other._bytesSent != null)
                _bytesSent = _bytesSent.GetValueOrDefault() + other._bytesSent.Value;
            if (other._sslTimeMSec != null)
                _sslTimeMSec = _sslTimeMSec.GetValueOrDefault() + other._sslTimeMSec;
        }

        /// <summary>
        /// Orders only by the raw request counter, independently of Equals.
        /// </summary>
        public int CompareTo(GlimpseAjaxRecord other)
        {
            return _requestCounter.CompareTo(other._requestCounter);
        }

        /// <summary>
        /// Field order must match Read exactly. Flags and hash come before the URL because Read
        /// decides whether to read the URL text from those two values. Example: version 1 writes
        /// the SSL boolean and no SSL time, version 2 writes both, and version 3 writes only the
        /// SSL time.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            byte writeVersion = Version;
            base.Write(writer);

            writer.Write((byte)_bitFlags);
            writer.Write(_requestCounter);
            writer.WriteNullable(_dnsTimeMSec);
            writer.WriteNullable(_connectTimeMSec);
            writer.WriteNullable(_waitTimeMSec);
            writer.WriteNullable(_loadTimeMSec);
            writer.WriteNullable(_durationTimeMSec);
            writer.WriteNullable(_bytesReceived);
            writer.WriteNullable(_bytesSent);

            // Versions before 3 carry IsSsl as an extra boolean in addition to the flags byte.
            if (writeVersion < 3)
                writer.Write(IsSsl);

            writer.Write(_pageUrlHashDJB2);
            // The URL text is written only when StoreUrl is set and the hash is non-zero, the same
            // test Read applies.
            if (StoreUrl && _pageUrlHashDJB2 > 0)
                writer.WriteVarString2(_pageUrl);

            // SSL time exists only from version 2 on, so version 1 streams end before it.
            if (writeVersion > 1)
                writer.WriteNullable(_sslTimeMSec);
            writer.WriteEndOfRecord();
        }

        /// <summary>
        /// Emits only the values that are present. The URL, hash and flags other than IsSsl are not
        /// written, which is why Equals ignores them for JSON-read records.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            //don't write version in json, always save newest version of the file
            IDictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();

            // A zero counter is omitted; reading the result back leaves the field at 0, and
            // RequestCounter then reports 1.
            if (_requestCounter > 0)
                dictionary[JsonKeyRequestCounter] = new JsonObject(_requestCounter);

            if (_dnsTimeMSec != null)
                dictionary[JsonKeyDnsTime] = new JsonObject(_dnsTimeMSec.Value);

            if (_connectTimeMSec != null)
                dictionary[JsonKeyConnectTime] = new JsonObject(_connectTimeMSec.Value);

            if (_waitTimeMSec != null)
                dictionary[JsonKeyWaitTime] = new JsonObject(_waitTimeMSec.Value);

            if (_loadTimeMSec != null)
                dictionary[JsonKeyLoadTime] = new JsonObject(_loadTimeMSec.Value);

            if (_durationTimeMSec != null)
                dictionary[JsonKeyDurationTime] = new JsonObject(_durationTimeMSec.Value);

            if (_bytesReceived != null)
                dictionary[JsonKeyResponseSize] = new JsonObject(_bytesReceived.Value);

            if (_bytesSent != null)
                dictionary[JsonKeySendSize] = new JsonObject(_bytesSent.Value);

            // SSL is encoded as protocol 1, and the SSL time is written only under it, matching
            // ReadDictionary, which reads the SSL time only after IsSsl is set.
            if (IsSsl)
            {
                dictionary[JsonKeyProtocol] = new JsonObject(1);

                if (_sslTimeMSec != null)
                {
                    dictionary[JsonKeySslTime] = new JsonObject(_sslTimeMSec.Value);
                }
            }

            writer = new JsonObject(dictionary);
        }

        /// <summary>
        /// Mirrors Write field by field. Version is taken after base.Read, and the gates below
        /// depend on it.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            byte readVersion = Version;

            _bitFlags = (Flags)reader.ReadByte();
            _requestCounter = reader.ReadUInt16();
            reader.ReadNullable(out _dnsTimeMSec);
            reader.ReadNullable(out _connectTimeMSec);
            reader.ReadNullable(out _waitTimeMSec);
            reader.ReadNullable(out _loadTimeMSec);
            reader.ReadNullable(out _durationTimeMSec);
            reader.ReadNullable(out _bytesReceived);
            reader.ReadNullable(out _bytesSent);

            // For older streams this boolean overrides the IsSsl bit that came in the flags byte.
            if (readVersion < 3)
                IsSsl = reader.ReadBoolean();

            _pageUrlHashDJB2 = reader.ReadUInt64();
            // Uses the StoreUrl bit and hash just read. When the test fails, _pageUrl keeps
            // whatever value it already had.
            if (StoreUrl && _pageUrlHashDJB2 > 0)
                reader.ReadVarString2(ref _pageUrl);

            if (readVersion > 1)
                reader.ReadNullable(out _sslTimeMSec);

            reader.ReadEndOfRecord();
        }

        /// <summary>
        /// Takes the URL path as given, without any base URL or site, then reads the measurements.
        /// </summary>
        public void Read(JsonObject reader)
        {
            IDictionary<string, JsonObject> dictionary = reader.DictionaryObject;

            JsonObject jsonObj;
            if (dictionary.TryGetValue(JsonKeyUrlPath, out jsonObj))
            {
                PageUrl = jsonObj.StringObject;
            }

            ReadDictionary(dictionary);
        }

        private const string ClassName = "GlimpseAjaxRecord";
        /// <summary>
        /// Binary layout gates compare against this: versions below 3 add the SSL boolean, and
        /// versions above 1 add the SSL time.
        /// </summary>
        public const byte CurrentVersionValue = 3;
        /// <summary>
        /// Short keys shared by Write(JsonObject) and ReadDictionary; both sides must use the same
        /// spelling.
        /// </summary>
        public const string JsonKeyDnsTime = "dn";
        public const string JsonKeyDurationTime = "dr";
        public const string JsonKeyConnectTime = "fc";
        public const string JsonKeyIsAsync = "ia";
        public const string JsonKeyLoadTime = "ld";
        public const string JsonKeyMethod = "md";
        public const string JsonKeyPort = "pt";
        public const string JsonKeyProtocol = "pr";
        public const string JsonKeyRequestCounter = "n";
        public const string JsonKeyResponseSize = "rs";
        public const string JsonKeySendSize = "ss";
        public const string JsonKeySslTime = "ssl";
        public const string JsonKeyUrlPath = "u";
        public const string JsonKeyWaitTime = "wt";
        /// <summary>
        /// Randomize keys carry the class name as a prefix so that they stay distinct within one
        /// shared parameter dictionary.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeBitFlagsKey = ClassName + ".BitFlags";
        public const string RandomizeBytesReceivedKey = ClassName + ".BytesReceived";
        public const string RandomizeBytesSentKey = ClassName + ".BytesSent";
        public const string RandomizeConnectTimeMSecKey = ClassName + ".ConnectTimeMSec";
        public const string RandomizeDnsTimeMSecKey = ClassName + ".DnsTimeMSec";
        public const string RandomizeDurationTimeMSecKey = ClassName + ".DurationTimeMSec";
        public const string RandomizeIsSslKey = ClassName + ".IsSsl";
        public const string RandomizeLoadTimeMSecKey = ClassName + ".LoadTimeMec";
        public const string RandomizePageUrlHostKey = ClassName + ".PageUrl";
        public const string RandomizePageUrlPathKey = ClassName + ".PageUrlPath";
        public const string RandomizeProductIdKey = ClassName + ".ProductId";
        public const string RandomizeProductTypeKey = ClassName + ".ProductType";
        public const string RandomizeProviderIdKey = ClassName + ".ProviderId";
        public const string RandomizeRequestCounterKey = ClassName + ".RequestCounter";
        public const string RandomizeSslTimeMSecKey = ClassName + ".SslTime";
        public const string RandomizeWaitTimeMSecKey = ClassName + ".WaitTimeMSec";
        /// <summary>
        /// The reserved hash is 0, the value that HasUrlData, the binary URL gate and
        /// PrepareForCache treat as having no hash.
        /// </summary>
        public const string ReservedOtherUrl = "Other";
        public const ulong ReservedOtherUrlHash = 0x00;

        /// <summary>
        /// Keys that are absent leave their fields untouched. The counter is read before any timing
        /// because every timing validator is given the per-request divisor.
        /// </summary>
        private void ReadDictionary(IDictionary<string, JsonObject> dictionary)
        {
            _readFromJson = true;
            JsonObject jsonValue;

            if (dictionary.TryGetValue(JsonKeyRequestCounter, out jsonValue))
            {
                _requestCounter = GlimpseDetailsRecord.ValidateUShort(jsonValue, "request-counter", this);
            }
            // At least 1 through the RequestCounter getter. Example: "n" = 4 passes 4, and a
            // missing or zero "n" passes 1.
            var averageCounter = RequestCounter;

            if (dictionary.TryGetValue(JsonKeyDnsTime, out jsonValue))
            {
                _dnsTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(jsonValue, "dns", this, averageCounter);
            }

            if (dictionary.TryGetValue(JsonKeyConnectTime, out jsonValue))
            {
                _connectTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(jsonValue, "connect", this, averageCounter);
            }

            if (dictionary.TryGetValue(JsonKeyWaitTime, out jsonValue))
            {
                _waitTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(jsonValue, "wait", this, averageCounter);
            }

            if (dictionary.TryGetValue(JsonKeyLoadTime, out jsonValue))
            {
                _loadTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(jsonValue, "load", this, averageCounter);
            }

            if (dictionary.TryGetValue(JsonKeyDurationTime, out jsonValue))
            {
                _durationTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(jsonValue, "duration", this, averageCounter);
            }

            // Sizes are validated without the counter, unlike the timings above.
            if (dictionary.TryGetValue(JsonKeyResponseSize, out jsonValue))
            {
                _bytesReceived = GlimpseDetailsRecord.ValidateIntNullable(jsonValue, "response-size", this);
            }

            if (dictionary.TryGetValue(JsonKeySendSize, out jsonValue))
            {
                _bytesSent = GlimpseDetailsRecord.ValidateIntNullable(jsonValue, "send-size", this);
            }

            // Any non-zero protocol value sets IsSsl and zero clears it. This must run before the
            // SSL time block below.
            if (dictionary.TryGetValue(JsonKeyProtocol, out jsonValue))
            {
                IsSsl = jsonValue.IntegerObject != 0;
            }

            // The SSL time is ignored unless IsSsl is already set, whether by the protocol key
            // here or by an earlier state.
            if (IsSsl && dictionary.TryGetValue(JsonKeySslTime, out jsonValue))
            {
                _sslTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(jsonValue, JsonKeySslTime, this, averageCounter);
            }
        }

        /// <summary>
        /// Clear runs first so that anything not drawn keeps its reset value. The version is drawn
        /// before the fields because it gates the SSL time, and each draw of 0 or less is stored as
        /// null.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();

            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            byte randomizeVersion = Version;

            _requestCounter = RandomizeUtility.RandomUShort(parameters, RandomizeRequestCounter);

            _connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeFullConnectTimeMSec);
            if (_connectTimeMSec <= 0) _connectTimeMSec = null;

            _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
            if (_dnsTimeMSec <= 0) _dnsTimeMSec = null;

            _loadTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeLoadTimeMSec);
            if (_loadTimeMSec <= 0) _loadTimeMSec = null;

            _waitTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeWaitTimeMSec);
            if (_waitTimeMSec <= 0) _waitTimeMSec = null;

            _durationTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDurationTimeMSec);
            if (_durationTimeMSec <= 0) _durationTimeMSec = null;

            _bytesReceived = RandomizeUtility.RandomInt(parameters, RandomizeBytesReceived);
            if (_bytesReceived <= 0) _bytesReceived = null;

            _bytesSent = RandomizeUtility.RandomInt(parameters, RandomizeBytesSent);
            if (_bytesSent <= 0) _bytesSent = null;

            IsSsl = RandomizeUtility.RandomBoolean(parameters, RandomizeIsSsl);
            // Replaces every bit, including the IsSsl bit drawn on the line before. The URL scheme
            // and SSL time below follow the final flags value.
            _bitFlags = (Flags)RandomizeUtility.RandomByte(parameters, RandomizeBitFlags);

            PageUrl = String.Format(
                CultureInfo.InvariantCulture,
                "http{0}://www.{1}.com/{2}",
                IsSsl ? "s" : String.Empty,
                RandomizeUtility.RandomString(parameters, RandomizePageUrlHost),
                RandomizeUtility.RandomString(parameters, RandomizePageUrlPath));

            // Matches the binary layout, where version 1 has no SSL time.
            if (randomizeVersion > 1 && IsSsl)
            {
                _sslTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSslTimeMSec);
                if (_sslTimeMSec <= 0) _sslTimeMSec = null;
            }
        }

        /// <summary>
        /// Duration and both sizes are reset to 0, while the other timings are reset to null.
        /// _readFromJson, _referrer and _parent are left as they were.
        /// </summary>
        private void Clear()
        {
            HasInvalidInput = false;

            _bitFlags = Flags.None;
            _requestCounter = 0;
            _dnsTimeMSec = null;
            _connectTimeMSec = null;
            _waitTimeMSec = null;
            _loadTimeMSec = null;
            _sslTimeMSec = null;

            _durationTimeMSec = 0;
            _bytesReceived = 0;
            _bytesSent = 0;

            _pageUrl = String.Empty;
            _pageUrlHashDJB2 = 0;
        }

        #region IEquatable

        /// <summary>
        /// When either record came from JSON, the base data, flags and hash/URL are skipped because
        /// the JSON form carries none of them. The URL text is compared only when this record's
        /// StoreUrl flag is set, so the result can depend on which side Equals is called on.
        /// </summary>
        public bool Equals(GlimpseAjaxRecord other)
        {
            bool jsonRead = _readFromJson || other._readFromJson;
            return
                (jsonRead || base.Equals(other)) &&
                ObjectUtility.Equals(_dnsTimeMSec, other._dnsTimeMSec) &&
                ObjectUtility.Equals(_connectTimeMSec, other._connectTimeMSec) &&
                ObjectUtility.Equals(_waitTimeMSec, other._waitTimeMSec) &&
                ObjectUtility.Equals(_loadTimeMSec, other._loadTimeMSec) &&
                ObjectUtility.Equals(_durationTimeMSec, other._durationTimeMSec) &&
                ObjectUtility.Equals(_bytesReceived, other._bytesReceived) &&
                ObjectUtility.Equals(_bytesSent, other._bytesSent) &&
                (jsonRead || _bitFlags.Equals(other._bitFlags)) &&
                ObjectUtility.Equals(_sslTimeMSec, other.SslTimeMSec) &&
                (jsonRead || (_pageUrlHashDJB2.Equals(other._pageUrlHashDJB2) && (!StoreUrl || String.Equals(_pageUrl, other._pageUrl))));
        }
        #endregion IEquatable

        #region IMonitorable

        /// <summary>
        /// Column order must stay in step with the cells written by GetMonitorContent.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Table().Tr().
                Th("Request-Counter").
                Th("Page Url").
                Th("Flags").
                Th("Dns<br/>Time (msec)").
                Th("Connect<br/>Time (msec)").
                Th("Ssl<br/>Time (msec)").
                Th("Wait<br/>Time (msec)").
                Th("Load<br/>Time (msec)").
                Th("Duration<br/>Time (msec)").
                Th("Bytes<br/>Received").
                Th("Bytes<br/>Send").
                TrEnd();
            return writer.ToString();
        }

        /// <summary>
        /// One row per record, with cells in the header's column order; null values go to Td as
        /// they are.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Tr().
                Td(_requestCounter).
                Td(_pageUrl).
                Td(EnumerationUtility.GetBitFlagsString<Flags>((long)_bitFlags, false, true)).
                Td(_dnsTimeMSec).
                Td(_connectTimeMSec).
                Td(_sslTimeMSec).
                Td(_waitTimeMSec).
                Td(_loadTimeMSec).
                Td(_durationTimeMSec).
                Td(_bytesReceived).
                Td(_bytesSent).
                TrEnd();
            return writer.ToString();
        }
        #endregion IMonitorable

        #region ICloneable

        /// <summary>
        /// Delegates to the copy constructor, so the clone has no parent or referrer.
        /// </summary>
        public object Clone()
        {
            return new GlimpseAjaxRecord(this);
        }
        #endregion ICloneable

        #region IReportAggregationData

        /// <summary>
        /// Per-request metrics divide the total by RequestCounter (at least 1), and Total metrics
        /// pass the raw sum. A null field stays null through the double? division. Example: load
        /// 600 with a counter of 3 gives 200. DocumentCompletes counts each record once, and any
        /// unlisted metric returns false.
        /// </summary>
        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            bool aggregated = false;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.Throughput:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (double?)_bytesReceived / RequestCounter, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TotalDataSize:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _bytesReceived, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.SendThroughput:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (double?)_bytesSent / RequestCounter, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TotalSendDataSize:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _bytesSent, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.ConnectTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (double?)_connectTimeMSec / RequestCounter, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TotalConnectTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _connectTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.DnsTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (double?)_dnsTimeMSec / RequestCounter, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TotalDnsTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _dnsTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.FullConnectTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (double?)FullConnectTimeMSec / RequestCounter, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TotalFullConnectTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, FullConnectTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.DocumentCompletes:
                    aggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, true, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.RequestsCounts:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _requestCounter, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.LoadTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (double?)_loadTimeMSec / RequestCounter, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TotalLoadTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _loadTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.SslTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (double?)_sslTimeMSec / RequestCounter, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TotalSslTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _sslTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TotalResponseTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (double?)ResponseTimeMSec / RequestCounter, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TotalTotalResponseTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, ResponseTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.WaitTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (double?)_waitTimeMSec / RequestCounter, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TotalWaitTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _waitTimeMSec, helperData);
                    break;
            }

            return aggregated;
        }

        /// <summary>
        /// Uses the same mapping as AggregateMeasurement but returns the value; unlisted metrics
        /// give null. The explicit null checks give the same result as the lifted division.
        /// TotalResponseTime is never null because ResponseTimeMSec is an int.
        /// </summary>
        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? result = null;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.Throughput:
                    result = _bytesReceived != null ? ((double?)_bytesReceived / RequestCounter) : null; 
                    break;
                case AvailablePartitionTestReportMetricType.TotalDataSize:
                    result = _bytesReceived;
                    break;
                case AvailablePartitionTestReportMetricType.SendThroughput:
                    result = _bytesSent != null ? ((double?)_bytesSent / RequestCounter) : null; 
                    break;
                case AvailablePartitionTestReportMetricType.TotalSendDataSize:
                    result = _bytesSent;
                    break;
                case AvailablePartitionTestReportMetricType.ConnectTime:
                    result = _connectTimeMSec != null ? ((double?)_connectTimeMSec / RequestCounter) : null;
                    break;
                case AvailablePartitionTestReportMetricType.TotalConnectTime:
                    result = _connectTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.DnsTime:
                    result = _dnsTimeMSec != null ? ((double?)_dnsTimeMSec / RequestCounter) : null;
                    break;
                case AvailablePartitionTestReportMetricType.TotalDnsTime:
                    result = _dnsTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.FullConnectTime:
                    result = FullConnectTimeMSec != null ? ((double?)FullConnectTimeMSec / RequestCounter) : null;
                    break;
                case AvailablePartitionTestReportMetricType.TotalFullConnectTime:
                    result = FullConnectTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.DocumentCompletes:
                    result = 1;
                    break;
                case AvailablePartitionTestReportMetricType.RequestsCounts:
                    result = _requestCounter;
                    break;
                case AvailablePartitionTestReportMetricType.LoadTime:
                    result = _loadTimeMSec != null ? ((double?)_loadTimeMSec / RequestCounter) : null;
                    break;
                case AvailablePartitionTestReportMetricType.TotalLoadTime:
                    result = _loadTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.SslTime:
                    result = _sslTimeMSec != null ? ((double?)_sslTimeMSec / RequestCounter) : null;
                    break;
                case AvailablePartitionTestReportMetricType.TotalSslTime:
                    result = _sslTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.TotalResponseTime:
                    result = (double?)ResponseTimeMSec / RequestCounter;
                    break;
                case AvailablePartitionTestReportMetricType.TotalTotalResponseTime:
                    result = ResponseTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.WaitTime:
                    result = _waitTimeMSec != null ? ((double?)_waitTimeMSec / RequestCounter) : null;
                    break;
                case AvailablePartitionTestReportMetricType.TotalWaitTime:
                    result = _waitTimeMSec;
                    break;
            }

            return result;
        }
        #endregion IReportAggregationData

        #region IReportDimensionData
        /// <summary>
        /// The Site filter resolves on this record through the delegate, with an empty string in
        /// place of null. Every other filter type is passed to the parent's web record and yields
        /// null when there is no parent or web record.
        /// </summary>
        public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            object key = null;
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.Site:
                    key = delGenerateObject(this, filter) ?? String.Empty;
                    break;
                default:
                    key = _parent?.WebRecord?.GetDimensionKey(filter, delGenerateObject);
                    break;
            }
            return key;
        }
        #endregion IReportDimensionData

        #region IReportDimensionRegistered
        /// <summary>
        /// Site plus the parent's dimensions. Without a parent, a new empty details record supplies
        /// the list, and each call builds a new list.
        /// </summary>
        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                List<AvailableLightCustomReportNonDateKey> list = new List<AvailableLightCustomReportNonDateKey>();
                list.Add(AvailableLightCustomReportNonDateKey.Site);
                list.AddRange((_parent ?? new GlimpseDetailsRecord()).RegisteredDimensions);
                return list;
            }
        }

        /// <summary>
        /// The 20 metric types listed here are exactly the cases handled by AggregateMeasurement
        /// and GetMetricValue; a new case needs adding in all three places.
        /// </summary>
        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                List<AvailablePartitionTestReportMetricType> list = new List<AvailablePartitionTestReportMetricType>();
                list.Add(AvailablePartitionTestReportMetricType.Throughput);
                list.Add(AvailablePartitionTestReportMetricType.TotalDataSize);
                list.Add(AvailablePartitionTestReportMetricType.SendThroughput);
                list.Add(AvailablePartitionTestReportMetricType.TotalSendDataSize);
                list.Add(AvailablePartitionTestReportMetricType.ConnectTime);
                list.Add(AvailablePartitionTestReportMetricType.TotalConnectTime);
                list.Add(AvailablePartitionTestReportMetricType.DnsTime);
                list.Add(AvailablePartitionTestReportMetricType.TotalDnsTime);
                list.Add(AvailablePartitionTestReportMetricType.FullConnectTime);
                list.Add(AvailablePartitionTestReportMetricType.TotalFullConnectTime);
                list.Add(AvailablePartitionTestReportMetricType.DocumentCompletes);
                list.Add(AvailablePartitionTestReportMetricType.RequestsCounts);
                list.Add(AvailablePartitionTestReportMetricType.LoadTime);
                list.Add(AvailablePartitionTestReportMetricType.TotalLoadTime);
                list.Add(AvailablePartitionTestReportMetricType.SslTime);
                list.Add(AvailablePartitionTestReportMetricType.TotalSslTime);
                list.Add(AvailablePartitionTestReportMetricType.TotalResponseTime);
                list.Add(AvailablePartitionTestReportMetricType.TotalTotalResponseTime);
                list.Add(AvailablePartitionTestReportMetricType.WaitTime);
                list.Add(AvailablePartitionTestReportMetricType.TotalWaitTime);

                return list;
            }
        }
        #endregion IReportDimensionRegistered


        /// <summary>
        /// Tests the raw counter, so a record with a counter of 0 is empty even though
        /// RequestCounter reports 1.
        /// </summary>
        public bool IsEmpty
        {
            get { return _requestCounter == 0; }
        }

        public GlimpseDetailsRecord Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        /// <summary>
        /// The unprepared URL last given to SetPageUrl; SetPageUrlDirect does not change it.
        /// </summary>
        public string Referrer
        {
            get { return _referrer; }
        }

        /// <summary>
        /// True when any of the given bits is set, not all of them. Example: GetFlags(StoreUrl |
        /// IsSsl) with only IsSsl set returns true.
        /// </summary>
        public bool GetFlags(Flags flags)
        {
            return 0 != (_bitFlags & flags);
        }

        /// <summary>
        /// Sets or clears only the given bits and leaves the others as they were.
        /// </summary>
        public void SetFlags(Flags flags, bool add)
        {
            if (add)
                _bitFlags |= flags;
            else
                _bitFlags &= ~flags;
        }

        /// <summary>
        /// Keeps the raw URL in _referrer, then stores the prepared URL and its hash as returned by
        /// GlimpseMatchDataFlyweight.PrepareUrlForHashDJB2 for the given site.
        /// </summary>
        public void SetPageUrl(string url, FeederGlimpseSite site = null)
        {
            _referrer = url;
            _pageUrl = GlimpseMatchDataFlyweight.PrepareUrlForHashDJB2(_referrer, site, out _pageUrlHashDJB2, 1000);
        }

        /// <summary>
        /// Replaces only the URL text; the hash and _referrer stay as they were.
        /// </summary>
        public void SetPageUrlDirect(string url)
        {
            _pageUrl = url;
        }

        /// <summary>
        /// Drops the URL text when a hash exists and StoreUrl is off. Key then returns an empty
        /// string.
        /// </summary>
        public void PrepareForCache()
        {
            if (_pageUrlHashDJB2 > 0 && !StoreUrl)
            {
                _pageUrl = null;
            }
        }

        /// <summary>
        /// The base class works with this value, 3.
        /// </summary>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        /// <summary>
        /// Reset by Clear. The validators in ReadDictionary receive this record as an argument.
        /// </summary>
        public bool HasInvalidInput
        {
            get; set;
        }

        public string InvalidDataLabel
        {
            get; set;
        }

        public string LabelPrefix
        {
            get { return "web-ajax"; }
        }

        /// <summary>
        /// The URL text, or an empty string when it is null, for example after PrepareForCache.
        /// </summary>
        public object Key
        {
            get { return _pageUrl ?? String.Empty; }
        }
    }
}
