/*
 * Holds the data for one AJAX request of a page view and moves it between three forms: a versioned
 * binary layout, a compact JSON dictionary and randomized test data. That data is a set of
 * nullable per-phase timings, byte counts, a request count, a URL with its hash and a byte of
 * flags. Records are built from JSON through TryCreate or the dictionary constructor and merged
 * with Aggregate. Reporting code then reads them through the metric and dimension methods, which
 * divide totals by RequestCounter. The owning GlimpseDetailsRecord, set through Parent, supplies
 * every dimension except the AJAX URL. Binary Write and Read must stay field-for-field mirrors,
 * and the record's version decides which optional fields are present in the stream.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion //using

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>
    /// Fields hold totals plus a request count. Aggregate adds records together, and the
    /// per-request metrics divide those totals by RequestCounter.
    /// </summary>
    public class GlimpseAjaxRecord :
        BaseVersionedData,
        ICloneable,
        IComparable<GlimpseAjaxRecord>,
        IEquatable<GlimpseAjaxRecord>,
        IInvalidInput,
        IJsonReaderWriter,
        IKey,
        IRandomize,
        IReportAggregationData,
        IReportDimensionData,
        IReportDimensionRegistered
    {
        #region Flags enum

        /// <summary>
        /// Binary Write and Read store these as a single byte, so every value must fit in eight
        /// bits. GetFlags and SetFlags read and change the bits.
        /// </summary>
        [Flags]
        public enum Flags
        {
            None = 0,
            /// <summary>
            /// When set, binary Write and Read carry the URL text after its hash, and Equals
            /// compares the text. When clear, only the hash is kept.
            /// </summary>
            StoreUrl = 0x00000001,
            IsOtherRecord = 0x00000002,
            /// <summary>
            /// From version 3 on, this bit alone carries SSL in binary. Versions below 3 also write
            /// a separate boolean after the byte counts.
            /// </summary>
            IsSsl = 0x00000004
        }

        #endregion //Private Enums

        #region Private data

        private const string ClassName = "GlimpseAjaxRecord";

        /// <summary>
        /// Write and Read branch on this value: version 2 and up carry SSL time, and versions below
        /// 3 carry the extra SSL boolean.
        /// </summary>
        public const byte CurrentVersionValue = 3;

        /// <summary>
        /// The name strings of these parameters match the public key constants further down
        /// character for character.
        /// </summary>
        public static readonly RandomizeParameter RandomizeProductId = new RandomizeParameter(ClassName + ".ProductId",
            1, 300);

        public static readonly RandomizeParameter RandomizeProductType = new RandomizeParameter(
            ClassName + ".ProductType",
            1, 10);

        public static readonly RandomizeParameter RandomizeProviderId = new RandomizeParameter(ClassName + ".ProviderId",
            1, 200);

        /// <summary>
        /// Built from the current version only, so randomized records use the newest binary layout.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(ClassName + ".Version",
            CurrentVersionValue);

        /// <summary>
        /// The upper bound is 4 + 2 + 1 = 7, which covers every combination of the three defined
        /// flags.
        /// </summary>
        private static readonly RandomizeParameter RandomizeBitFlags = new RandomizeParameter(
            ClassName + ".BitFlags",
            0, (int)Flags.IsSsl + (int)Flags.IsOtherRecord + (int)Flags.StoreUrl);

        private static readonly RandomizeParameter RandomizeBytesReceived = new RandomizeParameter(
            ClassName + ".BytesReceived", 0, 3000);

        private static readonly RandomizeParameter RandomizeBytesSent = new RandomizeParameter(ClassName + ".BytesSent",
            0, 3000);

        private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(
            ClassName + ".DnsTimeMSec", 1, 2000);

        private static readonly RandomizeParameter RandomizeDurationTimeMSec = new RandomizeParameter(
            ClassName + ".DurationTimeMSec", 1, 5000);

        /// <summary>
        /// Named ".ConnectTimeMSec" to match RandomizeConnectTimeMSecKey. Randomize draws
        /// _connectTimeMSec from it, not the computed FullConnectTimeMSec.
        /// </summary>
        private static readonly RandomizeParameter RandomizeFullConnectTimeMSec = new RandomizeParameter(
            ClassName + ".ConnectTimeMSec",
            1, 2000);

        private static readonly RandomizeParameter RandomizeIsSsl = new RandomizeParameter(ClassName + ".IsSsl", 0, 0, 0,
            0, 1);

        /// <summary>
        /// Host and path are lower-case strings with bounds 8 and 16. Randomize joins them into a
        /// URL.
        /// </summary>
        private static readonly RandomizeParameter RandomizePageUrlHost = new EnglishStringRandomizeParameter(
            ClassName + ".PageUrl", RandomizeStringCase.Lower, 8, 16);

        private static readonly RandomizeParameter RandomizePageUrlPath = new EnglishStringRandomizeParameter(
            ClassName + ".PageUrlPath", RandomizeStringCase.Lower, 8, 16);

        private static readonly RandomizeParameter RandomizeLoadTimeMSec =
            new RandomizeParameter(ClassName + ".LoadTimeMec", 1, 2000);

        private static readonly RandomizeParameter RandomizeRequestCounter = new RandomizeParameter(
            ClassName + ".RequestCounter", 1, 10);

        private static readonly RandomizeParameter RandomizeSslTimeMSec = new RandomizeParameter(ClassName + ".SslTime"
            , 1, 2000);

        private static readonly RandomizeParameter RandomizeWaitTimeMSec =
            new RandomizeParameter(ClassName + ".WaitTimeMSec", 1, 2000);

        /// <summary>
        /// Each key must equal the name given to the matching parameter above, exactly, including
        /// its spelling.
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
        /// Short keys of the compact JSON form. The key u is read by Read(JsonObject) and TryCreate
        /// but is never written back by Write(out JsonObject).
        /// </summary>
        public const string JsonKeyDnsTime = "dn";

        public const string JsonKeyDurationTime = "dr";

        public const string JsonKeyConnectTime = "fc";

        public const string JsonKeyIsAsync = "ia";

        public const string JsonKeyRequestCounter = "n";

        public const string JsonKeyLoadTime = "ld";

        public const string JsonKeyMethod = "md";

        public const string JsonKeyPort = "pt";

        public const string JsonKeyProtocol = "pr";

        public const string JsonKeyResponseSize = "rs";

        public const string JsonKeySendSize = "ss";

        public const string JsonKeySslTime = "ssl";

        public const string JsonKeyUrlPath = "u";

        public const string JsonKeyWaitTime = "wt";

        public const string ReservedOtherUrl = "Other";

        /// <summary>
        /// A hash of 0 counts as "no URL". HasUrlData, the binary URL text in Write and Read, and
        /// PrepareForCache all require a hash above 0.
        /// </summary>
        public const ulong ReservedOtherUrlHash = 0;

        /// <summary>
        /// All flags live in this one field. IsSsl, StoreUrl and IsOtherRecord are views over its
        /// bits.
        /// </summary>
        private Flags _bitFlags = Flags.None;

        /// <summary>
        /// Null means "not reported" and stays distinct from 0 in JSON, in binary and in Equals.
        /// Aggregate adds only non-null values.
        /// </summary>
        private int? _bytesReceived;

        private int? _bytesSent;

        private int? _connectTimeMSec;

        private int? _dnsTimeMSec;

        private int? _durationTimeMSec;

        private int? _loadTimeMSec;

        /// <summary>
        /// Holds the prepared form returned by PrepareUrlForHashDJB2, not the raw input. The raw
        /// input is kept in _referrer.
        /// </summary>
        private string _pageUrl;

        private ulong _pageUrlHashDJB2;

        /// <summary>
        /// Set by ReadDictionary. It lets Equals skip base data, flags and URL, none of which the
        /// JSON form carries.
        /// </summary>
        private bool _readFromJson;

        /// <summary>
        /// Raw count, 0 when unset. The RequestCounter property raises it to at least 1, while
        /// IsEmpty and the RequestCount metric use it as is.
        /// </summary>
        private ushort _requestCounter;

        private int? _sslTimeMSec;

        private int? _waitTimeMSec;

        #region Properties

        /// <summary>
        /// Needs both a non-zero hash and non-empty text. After PrepareForCache drops the text,
        /// this is false even though the hash remains.
        /// </summary>
        public bool HasUrlData => 0 < _pageUrlHashDJB2 && !string.IsNullOrEmpty(_pageUrl);

        /// <summary>
        /// Backed by a flag bit, so it survives a binary round trip but is not part of the JSON
        /// form.
        /// </summary>
        public bool IsOtherRecord
        {
            get { return GetFlags(Flags.IsOtherRecord); }
            set => SetFlags(Flags.IsOtherRecord, value);
        }

        /// <summary>
        /// Travels in JSON as the pr key. In binary it travels in the flags byte, plus a separate
        /// boolean for versions below 3.
        /// </summary>
        public bool IsSsl
        {
            get { return GetFlags(Flags.IsSsl); }
            set => SetFlags(Flags.IsSsl, value);
        }

        /// <summary>
        /// Read-only here. JSON reading, Aggregate and Randomize set the field.
        /// </summary>
        public int? BytesReceived => _bytesReceived;

        public int? BytesSent => _bytesSent;

        public int? DnsTimeMSec
        {
            get { return _dnsTimeMSec; }
            set => _dnsTimeMSec = value;
        }

        public int? ConnectTimeMSec
        {
            get { return _connectTimeMSec; }
            set => _connectTimeMSec = value;
        }

        /// <summary>
        /// Null only when both parts are null; otherwise a missing part counts as 0. For example,
        /// connect 120 with SSL null gives 120, and connect 120 with SSL 30 gives 150.
        /// </summary>
        public int? FullConnectTimeMSec
        {
            get
            {
                if (null != _connectTimeMSec || null != _sslTimeMSec)
                {
                    var value = 0;
                    if (null != _connectTimeMSec) value += _connectTimeMSec.Value;
                    if (null != _sslTimeMSec) value += _sslTimeMSec.Value;
                    return value;
                }

                return null;
            }
        }

        public int? LoadTimeMSec
        {
            get { return _loadTimeMSec; }
            set => _loadTimeMSec = value;
        }

        public string PageUrl
        {
            get { return _pageUrl; }
            set => SetPageUrl(value);
        }

        public ushort RequestCounter
        {
            // Reports 0 as 1, so the per-request metrics never divide by zero. A record read
            // without an n key therefore reports RequestCounter 1 while IsEmpty is still true.
            get => Math.Max((ushort)1, _requestCounter);
            set => _requestCounter = value;
        }

        /// <summary>
        /// Sums all six timings with nulls taken as 0, so it is never null and is 0 when nothing
        /// was reported. For example, dns 10, connect 20, wait 30 and the rest null give 60.
        /// </summary>
        public int ResponseTimeMSec
        {
            get
            {
                var value = 0;
                if (null != _dnsTimeMSec) value += _dnsTimeMSec.Value;
                if (null != _connectTimeMSec) value += _connectTimeMSec.Value;
                if (null != _sslTimeMSec) value += _sslTimeMSec.Value;
                if (null != _waitTimeMSec) value += _waitTimeMSec.Value;
                if (null != _loadTimeMSec) value += _loadTimeMSec.Value;
                if (null != _durationTimeMSec) value += _durationTimeMSec.Value;
                return value;
            }
        }

        public int? SslTimeMSec
        {
            get { return _sslTimeMSec; }
            set => _sslTimeMSec = value;
        }

        public bool StoreUrl
        {
            get { return GetFlags(Flags.StoreUrl); }
            set => SetFlags(Flags.StoreUrl, value);
        }

        public int? WaitTimeMSec
        {
            get => _waitTimeMSec;
            set => _waitTimeMSec = value;
        }

        /// <summary>
        /// Setting this leaves _pageUrl and _referrer unchanged; SetPageUrl is the path that sets
        /// text and hash together.
        /// </summary>
        public ulong UrlHashDJB2
        {
            get => _pageUrlHashDJB2;
            set => _pageUrlHashDJB2 = value;
        }

        #endregion //Properties

        #region IBinaryData Members

        public override byte CurrentVersion => CurrentVersionValue;

        #endregion //IBinaryData Members

        #region IInvalidInput Members

        /// <summary>
        /// Passed as this to the GlimpseDetailsRecord validators during JSON reading. Clear resets
        /// HasInvalidInput but not the label.
        /// </summary>
        public bool HasInvalidInput { get; set; }
        public string InvalidDataLabel { get; set; }

        #endregion //IInvalidData Members

        #region IMonitorItem Members

        public string LabelPrefix => "web-ajax";

        #endregion //IMonitorItem Members

        #region IKey Members

        /// <summary>
        /// Falls back to an empty string, so every record without URL text, including one cleared
        /// by PrepareForCache, yields the same key.
        /// </summary>
        public object Key => _pageUrl ?? string.Empty;

        #endregion //IKey Members

        /// <see cref="IReportDimensionRegistered" />
        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            // Lists the AJAX URL dimension first, which GetDimensionKey answers itself. Then come
            // the parent's dimensions, which GetDimensionKey forwards to the parent's WebRecord.
            // With no parent, a new GlimpseDetailsRecord supplies that part of the list.
            get
            {
                List<AvailableLightCustomReportNonDateKey> availableList =
                    new List<AvailableLightCustomReportNonDateKey>();

                availableList.Add(AvailableLightCustomReportNonDateKey.WebPageAjaxUrl);

                GlimpseDetailsRecord glimpse = Parent ?? new GlimpseDetailsRecord();
                availableList.AddRange(glimpse.RegisteredDimensions);

                return availableList;
            }
        }

        /// <see cref="IReportMetricRegistered" />
        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            // Each metric listed here has a case in both AggregateMeasurement and GetMetricValue.
            // A metric added here without those cases reports false and null.
            get
            {
                List<AvailablePartitionTestReportMetricType> availableList =
                    new List<AvailablePartitionTestReportMetricType>();

                availableList.Add(AvailablePartitionTestReportMetricType.BytesReceivedPerRequest);
                availableList.Add(AvailablePartitionTestReportMetricType.BytesReceived);
                availableList.Add(AvailablePartitionTestReportMetricType.BytesSentPerRequest);
                availableList.Add(AvailablePartitionTestReportMetricType.BytesSent);
                availableList.Add(AvailablePartitionTestReportMetricType.ConnectTimePerRequest);
                availableList.Add(AvailablePartitionTestReportMetricType.ConnectTime);
                availableList.Add(AvailablePartitionTestReportMetricType.DnsTimePerRequest);
                availableList.Add(AvailablePartitionTestReportMetricType.DnsTime);
                availableList.Add(AvailablePartitionTestReportMetricType.FullConnectTimePerRequest);
                availableList.Add(AvailablePartitionTestReportMetricType.FullConnectTime);
                availableList.Add(AvailablePartitionTestReportMetricType.Hits);
                availableList.Add(AvailablePartitionTestReportMetricType.RequestCount);
                availableList.Add(AvailablePartitionTestReportMetricType.LoadTimePerRequest);
                availableList.Add(AvailablePartitionTestReportMetricType.LoadTime);
                availableList.Add(AvailablePartitionTestReportMetricType.SslTimePerRequest);
                availableList.Add(AvailablePartitionTestReportMetricType.SslTime);
                availableList.Add(AvailablePartitionTestReportMetricType.ResponseTime);
                availableList.Add(AvailablePartitionTestReportMetricType.ResponseTimePerRequest);
                availableList.Add(AvailablePartitionTestReportMetricType.WaitTimePerRequest);
                availableList.Add(AvailablePartitionTestReportMetricType.WaitTime);
                return availableList;
            }
        }

        /// <see cref="IReportData" />
        public bool IsEmpty => _requestCounter == 0;

        /// <summary>
        /// The copy constructor does not copy this, so Clone returns a record without a parent.
        /// Dimension lookups other than the AJAX URL then return null until Parent is set again.
        /// </summary>
        public GlimpseDetailsRecord Parent
        {
            get => _parent;
            set => _parent = value;
        }

        /// <summary>
        /// The raw URL last passed to SetPageUrl, before preparation. It is null until then and is
        /// not carried over by the copy constructor.
        /// </summary>
        public string Referrer => _referrer;

        private GlimpseDetailsRecord _parent;
        #endregion //Data Members

        #region Private data

        private string _referrer;

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public GlimpseAjaxRecord(GlimpseAjaxRecord copyFrom)
            : base(copyFrom)
        {
            // Copies every binary and JSON field plus _readFromJson. _parent, _referrer,
            // HasInvalidInput and InvalidDataLabel stay at their defaults on the copy.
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

        #endregion //Private data

        public GlimpseAjaxRecord()
        {
        }

        /// <summary>
        /// Reads only the metric keys; the u key is not applied here. The URL stays empty until
        /// SetPageUrl is called, as TryCreate does next.
        /// </summary>
        public GlimpseAjaxRecord(IDictionary<string, JsonObject> dictionary)
        {
            ReadDictionary(dictionary);
        }

        /// <summary>
        /// Delegates to RandomizeUtility, passing this class's current version and the key of its
        /// version parameter.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue,
                RandomizeVersionKey);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static bool TryCreate(IDictionary<string, JsonObject> dictionary, string baseUrl, FeederGlimpseSite site,
            out GlimpseAjaxRecord ajaxRecord)
        {
            // Set to null up front, so the out value is null whenever false is returned.
            ajaxRecord = null;
            // not a GlimpseAjaxRecord
            if (!dictionary.TryGetValue(JsonKeyUrlPath, out JsonObject keyUrl))
            {
                return false;
            }

            // The metric fields are read first. The stored URL is then the base URL with the u
            // value appended, prepared and hashed using the site passed in.
            ajaxRecord = new GlimpseAjaxRecord(dictionary);


            ajaxRecord.SetPageUrl(baseUrl + keyUrl.StringObject, site);

            return true;
        }

        /// <summary>
        /// Adds another record's totals into this one. Flags, URL, hash, _readFromJson and Parent
        /// of this record are left as they are.
        /// </summary>
        public void Aggregate(GlimpseAjaxRecord other)
        {
            // The sum is cast back to ushort and wraps past 65535. For example, 60000 + 10000
            // stores 4464.
            _requestCounter = (ushort)(_requestCounter + other._requestCounter);

            // A field that is null on the other record leaves this one unchanged, and a null here
            // counts as 0. So null + 25 gives 25, and 40 + null stays 40.
            if (null != other._dnsTimeMSec) _dnsTimeMSec = (_dnsTimeMSec ?? 0) + other._dnsTimeMSec.Value;
            if (null != other._durationTimeMSec) _durationTimeMSec = (_durationTimeMSec ?? 0) + other._durationTimeMSec.Value;
            if (null != other._connectTimeMSec) _connectTimeMSec = (_connectTimeMSec ?? 0) + other._connectTimeMSec.Value;
            if (null != other._waitTimeMSec) _waitTimeMSec = (_waitTimeMSec ?? 0) + other._waitTimeMSec.Value;
            if (null != other._loadTimeMSec) _loadTimeMSec = (_loadTimeMSec ?? 0) + other._loadTimeMSec.Value;
            if (null != other._bytesReceived) _bytesReceived = (_bytesReceived ?? 0) + other._bytesReceived.Value;
            if (null != other._bytesSent) _bytesSent = (_bytesSent ?? 0) + other._bytesSent.Value;

            if (null != other._sslTimeMSec)
            {
                _sslTimeMSec = (_sslTimeMSec ?? 0) + other._sslTimeMSec;
            }
        }

        #region IComparable Members

        /// <summary>
        /// Orders by the raw request count only, so two records with equal counts compare as 0 even
        /// when Equals is false.
        /// </summary>
        public int CompareTo(GlimpseAjaxRecord other) => _requestCounter.CompareTo(other._requestCounter);

        #endregion //IBinaryData Members

        #region IBinaryData Members

        /// <summary>
        /// Layout in order: base data, the flags byte, the ushort counter, then seven nullable ints
        /// (dns, connect, wait, load, duration, received, sent). Next come the SSL boolean for
        /// versions below 3, the 8-byte hash, the URL text when StoreUrl is set and the hash is
        /// above 0, SSL time from version 2 on, and the end marker. Read must consume exactly this
        /// sequence.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            // This Version value decides the optional fields below, and Read branches on the same
            // values.
            byte localVersion = Version;
            base.Write(writer);
            // Only the low byte of the flags is stored, which holds all three defined bits.
            writer.Write((byte)_bitFlags);

            writer.Write(_requestCounter);

            BinaryFileUtility.WriteNullable(writer, _dnsTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _connectTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _waitTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _loadTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _durationTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _bytesReceived);
            BinaryFileUtility.WriteNullable(writer, _bytesSent);

            // For versions 1 and 2, SSL is stored twice, in the flags byte and here. On Read, this
            // boolean decides.
            if (localVersion < 3) writer.Write(IsSsl);
            writer.Write(_pageUrlHashDJB2);
            // Read applies the same two tests to the flags and hash it has just read, so both
            // sides agree on whether the text is present.
            if (StoreUrl && 0 < _pageUrlHashDJB2) BinaryFileUtility.WriteVarString2(writer, _pageUrl);

            // Versions 2 and 3 carry SSL time. When Read handles version 1, it leaves _sslTimeMSec
            // as it was.
            if (1 < localVersion) BinaryFileUtility.WriteNullable(writer, _sslTimeMSec);

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Writes only what is present: n when above 0, each non-null timing and size, and pr = 1
        /// with ssl only for SSL records. URL, base data and the other flags are left out, which is
        /// why Equals relaxes its checks for JSON-read records.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            IDictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();

            if (_requestCounter > 0) dictionary[JsonKeyRequestCounter] = new JsonObject((long)_requestCounter);

            if (null != _dnsTimeMSec) dictionary[JsonKeyDnsTime] = new JsonObject((long)_dnsTimeMSec.Value);
            if (null != _connectTimeMSec) dictionary[JsonKeyConnectTime] = new JsonObject((long)_connectTimeMSec.Value);
            if (null != _waitTimeMSec) dictionary[JsonKeyWaitTime] = new JsonObject((long)_waitTimeMSec.Value);
            if (null != _loadTimeMSec) dictionary[JsonKeyLoadTime] = new JsonObject((long)_loadTimeMSec.Value);
            if (null != _durationTimeMSec) dictionary[JsonKeyDurationTime] = new JsonObject((long)_durationTimeMSec.Value);
            if (null != _bytesReceived) dictionary[JsonKeyResponseSize] = new JsonObject((long)_bytesReceived.Value);
            if (null != _bytesSent) dictionary[JsonKeySendSize] = new JsonObject((long)_bytesSent.Value);

            if (IsSsl)
            {
                dictionary[JsonKeyProtocol] = new JsonObject(1L);
                // An SSL time on a record without the IsSsl flag is not written.
                if (null != _sslTimeMSec) dictionary[JsonKeySslTime] = new JsonObject((long)_sslTimeMSec.Value);
            }

            writer = new JsonObject(dictionary);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // Taken once the base part has been consumed. The version branches below must match
            // those in Write.
            byte localVersion = Version;

            _bitFlags = (Flags)reader.ReadByte();

            _requestCounter = reader.ReadUInt16();

            BinaryFileUtility.ReadNullable(reader, out _dnsTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _connectTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _waitTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _loadTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _durationTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _bytesReceived);
            BinaryFileUtility.ReadNullable(reader, out _bytesSent);
            // Overwrites the IsSsl bit from the flags byte just read with the stored boolean.
            if (localVersion < 3) IsSsl = reader.ReadBoolean();

            _pageUrlHashDJB2 = reader.ReadUInt64();
            // Reads the URL text only when the flags and hash show that Write stored it; otherwise
            // _pageUrl keeps its earlier value.
            if (StoreUrl && 0 < _pageUrlHashDJB2) BinaryFileUtility.ReadVarString2(reader, ref _pageUrl);

            if (1 < localVersion) BinaryFileUtility.ReadNullable(reader, out _sslTimeMSec);

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion //IBinaryData Members

        /// <summary>
        /// Applies u through SetPageUrl with no site, so the URL is prepared and hashed, then reads
        /// the metric keys. Fields whose keys are missing keep their previous values.
        /// </summary>
        public void Read(JsonObject reader)
        {
            IDictionary<string, JsonObject> dictionary = reader.DictionaryObject;
            if (dictionary.TryGetValue(JsonKeyUrlPath, out JsonObject keyUrl)) PageUrl = keyUrl.StringObject;

            ReadDictionary(dictionary);
        }

        private void ReadDictionary(IDictionary<string, JsonObject> dictionary)
        {
            // Marks the record as JSON-sourced for Equals, even when the dictionary holds none of
            // the known keys.
            _readFromJson = true;

            if (dictionary.TryGetValue(JsonKeyRequestCounter, out JsonObject keyRequestCounter))
                _requestCounter = GlimpseDetailsRecord.ValidateUShort(keyRequestCounter, "request-counter", this);

            // The count is read before the timings because every timing validator takes it. The
            // property gives at least 1, so a missing n or n = 0 passes 1.
            int requestCounter = RequestCounter;

            if (dictionary.TryGetValue(JsonKeyDnsTime, out JsonObject keyDnsTime))
                _dnsTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(keyDnsTime, "dns", this,
                    requestCounter);

            if (dictionary.TryGetValue(JsonKeyConnectTime, out JsonObject keyConnectTime))
                _connectTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(keyConnectTime, "connect",
                    this, requestCounter);

            if (dictionary.TryGetValue(JsonKeyWaitTime, out JsonObject keyWaitTime))
                _waitTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(keyWaitTime, "wait", this,
                    requestCounter);

            if (dictionary.TryGetValue(JsonKeyLoadTime, out JsonObject keyLoadTime))
                _loadTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(keyLoadTime, "load", this,
                    requestCounter);

            if (dictionary.TryGetValue(JsonKeyDurationTime, out JsonObject keyDuration))
                _durationTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(keyDuration, "duration",
                    this, requestCounter);

            // Sizes go through the plain validator, which is not given the request count.
            if (dictionary.TryGetValue(JsonKeyResponseSize, out JsonObject keyResponseSize))
                _bytesReceived = GlimpseDetailsRecord.ValidateIntNullable(keyResponseSize, "response-size", this);

            if (dictionary.TryGetValue(JsonKeySendSize, out JsonObject keySendSize))
                _bytesSent = GlimpseDetailsRecord.ValidateIntNullable(keySendSize, "send-size", this);

            // Any non-zero pr value sets IsSsl and 0 clears it. With no pr key, the bit keeps its
            // earlier value.
            if (dictionary.TryGetValue(JsonKeyProtocol, out JsonObject keyProtocol))
                IsSsl = (keyProtocol.IntegerObject != 0);

            // Depends on pr having been handled just above, so an ssl value on a non-SSL record is
            // ignored.
            if (IsSsl && dictionary.TryGetValue(JsonKeySslTime, out JsonObject keySslTime))
                _sslTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(keySslTime, JsonKeySslTime,
                    this, requestCounter);
        }

        #region IRandomize Members

        /// <summary>
        /// Clear runs first, so every field starts from a known state before values are drawn.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();

            // Drawn before the other values because it decides below whether an SSL time is
            // generated.
            Version = parameters.RandomByte(RandomizeVersion);
            byte localVersion = Version;

            _requestCounter = parameters.RandomUShort(RandomizeRequestCounter);

            // Every timing and size below follows the same rule: a draw of 0 or less is stored as
            // null, matching how an unreported value looks after JSON reading.
            _connectTimeMSec = parameters.RandomInt(RandomizeFullConnectTimeMSec);
            if (0 >= _connectTimeMSec) _connectTimeMSec = null; // Zero or less

            _dnsTimeMSec = parameters.RandomInt(RandomizeDnsTimeMSec);
            if (0 >= _dnsTimeMSec) _dnsTimeMSec = null; // Zero or less

            _loadTimeMSec = parameters.RandomInt(RandomizeLoadTimeMSec);
            if (0 >= _loadTimeMSec) _loadTimeMSec = null; // Zero or less

            _waitTimeMSec = parameters.RandomInt(RandomizeWaitTimeMSec);
            if (0 >= _waitTimeMSec) _waitTimeMSec = null; // Zero or less

            _durationTimeMSec = parameters.RandomInt(RandomizeDurationTimeMSec);
            if (0 >= _durationTimeMSec) _durationTimeMSec = null; // Zero or less

            _bytesReceived = parameters.RandomInt(RandomizeBytesReceived);
            if (0 >= _bytesReceived) _bytesReceived = null; // Zero or less

            _bytesSent = parameters.RandomInt(RandomizeBytesSent);
            if (0 >= _bytesSent) _bytesSent = null; // Zero or less

            IsSsl = parameters.RandomBoolean(RandomizeIsSsl);

            // The URL scheme and the SSL time below read IsSsl after this assignment, so they
            // follow the IsSsl bit in this random byte, which ranges from 0 to 7.
            _bitFlags = (Flags)parameters.RandomByte(RandomizeBitFlags);

            // Goes through the PageUrl setter and so through SetPageUrl, which sets the hash and
            // _referrer the same way as for real input.
            PageUrl = string.Format(CultureInfo.InvariantCulture, "http{0}://www.{1}.com/{2}",
                IsSsl ? "s" : string.Empty,
                parameters.RandomString(RandomizePageUrlHost),
                parameters.RandomString(RandomizePageUrlPath));

            // An SSL time is generated only for version 2 and up and only on SSL records, matching
            // what Write stores and what JSON emits.
            if (1 < localVersion)
            {
                if (IsSsl)
                {
                    _sslTimeMSec = parameters.RandomInt(RandomizeSslTimeMSec);
                    if (0 >= _sslTimeMSec) _sslTimeMSec = null; // Zero or less
                }
            }
        }

        #endregion //IRandomize Members

        /// <summary>
        /// Resets the fields that Randomize draws. Version, _readFromJson, _parent, _referrer and
        /// InvalidDataLabel are left alone. Duration and the byte counts become 0, while the other
        /// timings become null.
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

            _pageUrl = string.Empty;
            _pageUrlHashDJB2 = 0;
        }

        /// <see cref="IEquatable{T}" />
        public bool Equals(GlimpseAjaxRecord other) =>
            (_readFromJson || other._readFromJson || base.Equals(other)) &&
            _dnsTimeMSec.Equals(other._dnsTimeMSec) &&
            _connectTimeMSec.Equals(other._connectTimeMSec) &&
            _waitTimeMSec.Equals(other._waitTimeMSec) &&
            _loadTimeMSec.Equals(other._loadTimeMSec) &&
            _durationTimeMSec.Equals(other._durationTimeMSec) &&
            _bytesReceived.Equals(other._bytesReceived) &&
            _bytesSent.Equals(other._bytesSent) &&
            (_readFromJson || other._readFromJson || _bitFlags.Equals(other._bitFlags)) &&
            _sslTimeMSec.Equals(other.SslTimeMSec) &&
            (_readFromJson || other._readFromJson ||
             (_pageUrlHashDJB2.Equals(other._pageUrlHashDJB2) &&
              (!StoreUrl || string.Equals(_pageUrl, other._pageUrl))));

        #region ILargeOutput Members

        /// <summary>
        /// Eleven columns, in the same order as the cells GetMonitorContent fills; the two methods
        /// must change together.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Table().Tr()
                .Th("Request-Counter")
                .Th("Page Url")
                .Th("Flags")
                .Th("Dns<br/>Time (msec)")
                .Th("Connect<br/>Time (msec)")
                .Th("Ssl<br/>Time (msec)")
                .Th("Wait<br/>Time (msec)")
                .Th("Load<br/>Time (msec)")
                .Th("Duration<br/>Time (msec)")
                .Th("Bytes<br/>Received")
                .Th("Bytes<br/>Send")
                .TrEnd();

            return writer.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            // Shows the raw fields, not the clamped RequestCounter, so an empty record shows 0.
            // The flags appear as a string of names built from the bits.
            writer.Tr()
                .Td(_requestCounter)
                .Td(_pageUrl)
                .Td(EnumerationUtility.GetBitFlagsString<Flags>((long)_bitFlags, false, true))
                .Td(_dnsTimeMSec)
                .Td(_connectTimeMSec)
                .Td(_sslTimeMSec)
                .Td(_waitTimeMSec)
                .Td(_loadTimeMSec)
                .Td(_durationTimeMSec)
                .Td(_bytesReceived)
                .Td(_bytesSent)
                .TrEnd();

            return writer.ToString();
        }

        #endregion //ILargeOutput Members

        /// ICloneable
        public object Clone() => new GlimpseAjaxRecord(this);

        /// <see cref="IReportAggregationData.AggregateMeasurement" />
        public bool AggregateMeasurement(IMeasurement measurement,
            AvailablePartitionTestReportMetricType metricType,
            ReportAggregationHelperData helperData)
        {
            // Stays false for any metric without a case below, and in that case nothing is passed
            // to the measurement.
            bool success = false;
            switch (metricType)
            {
                // Per-request values divide the total by RequestCounter, which is at least 1. For
                // example, 3000 bytes over 4 requests give 750, and a null total gives null.
                case AvailablePartitionTestReportMetricType.BytesReceivedPerRequest:
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement,
                        (null == _bytesReceived || 0.00 >= RequestCounter) ? null
                            : (double?)_bytesReceived / RequestCounter,
                        helperData);
                    break;
                case AvailablePartitionTestReportMetricType.BytesReceived:
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, _bytesReceived,
                        helperData);
                    break;
                case AvailablePartitionTestReportMetricType.BytesSentPerRequest:
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement,
                        (null == _bytesSent || 0.00 >= RequestCounter) ? null
                            : (double?)_bytesSent / RequestCounter,
                        helperData);
                    break;
                case AvailablePartitionTestReportMetricType.BytesSent:
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, _bytesSent, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.ConnectTimePerRequest:
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement,
                        (null == _connectTimeMSec || 0 >= RequestCounter) ? null
                            : (double?)_connectTimeMSec / RequestCounter,
                        helperData);
                    break;
                case AvailablePartitionTestReportMetricType.ConnectTime:
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, _connectTimeMSec,
                        helperData);
                    break;
                case AvailablePartitionTestReportMetricType.DnsTimePerRequest:
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement,
                        (null == _dnsTimeMSec || 0 >= RequestCounter)
                            ? null : (double?)_dnsTimeMSec / RequestCounter,
                        helperData);
                    break;
                case AvailablePartitionTestReportMetricType.DnsTime:
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, _dnsTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.FullConnectTimePerRequest:
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement,
                        (null == FullConnectTimeMSec || 0 >= RequestCounter)
                            ? null : (double?)FullConnectTimeMSec / RequestCounter,
                        helperData);
                    break;
                case AvailablePartitionTestReportMetricType.FullConnectTime:
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, FullConnectTimeMSec,
                        helperData);
                    break;
                // Each record counts as one hit, whatever its request count.
                case AvailablePartitionTestReportMetricType.Hits:
                    success = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, true, helperData);
                    break;
                // Uses the raw counter, so an empty record contributes 0 here while its
                // per-request metrics divide by 1.
                case AvailablePartitionTestReportMetricType.RequestCount:
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, (int)_requestCounter,
                        helperData);
                    break;
                case AvailablePartitionTestReportMetricType.LoadTimePerRequest:
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement,
                        (null == _loadTimeMSec || 0 >= RequestCounter) ? null
                            : (double?)_loadTimeMSec / RequestCounter, helperData
                    );
                    break;
                case AvailablePartitionTestReportMetricType.LoadTime:
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, _loadTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.SslTimePerRequest:
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement,
                        (null == _sslTimeMSec || 0 >= RequestCounter) ? null
                            : (double?)_sslTimeMSec / RequestCounter,
                        helperData);
                    break;
                case AvailablePartitionTestReportMetricType.SslTime:
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, _sslTimeMSec, helperData);
                    break;
                // No null test is needed because ResponseTimeMSec is never null; an empty record
                // gives 0.
                case AvailablePartitionTestReportMetricType.ResponseTimePerRequest:
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement,
                        (double?)ResponseTimeMSec / RequestCounter,
                        helperData);
                    break;
                case AvailablePartitionTestReportMetricType.ResponseTime:
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, ResponseTimeMSec,
                        helperData);
                    break;
                case AvailablePartitionTestReportMetricType.WaitTimePerRequest:
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement,
                        (null == _waitTimeMSec || 0 >= RequestCounter) ? null
                            : (double?)_waitTimeMSec / RequestCounter,
                        helperData);
                    break;
                case AvailablePartitionTestReportMetricType.WaitTime:
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, _waitTimeMSec,
                        helperData);
                    break;
            }

            return success;
        }

        /// <see cref="IReportDataAggregationKey.GetMetricValue" />
        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType,
            ReportAggregationHelperData helperData)
        {
            // Applies the same formulas as AggregateMeasurement but returns the value; metrics
            // without a case give null.
            double? value = null;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.BytesReceivedPerRequest:
                    value = (null == _bytesReceived || 0.00 >= RequestCounter)
                        ? null
                        : (double?)_bytesReceived / RequestCounter;
                    break;
                case AvailablePartitionTestReportMetricType.BytesReceived:
                    value = (double?)_bytesReceived;
                    break;
                case AvailablePartitionTestReportMetricType.BytesSentPerRequest:
                    value = (null == _bytesSent || 0.00 >= RequestCounter)
                        ? null
                        : (double?)_bytesSent / RequestCounter;
                    break;
                case AvailablePartitionTestReportMetricType.BytesSent:
                    value = (double?)_bytesSent;
                    break;
                case AvailablePartitionTestReportMetricType.ConnectTimePerRequest:
                    value = (null == _connectTimeMSec || 0 >= RequestCounter) ? null
                        : (double?)_connectTimeMSec / RequestCounter;
                    break;
                case AvailablePartitionTestReportMetricType.ConnectTime:
                    value = (double?)_connectTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.DnsTimePerRequest:
                    value = (null == _dnsTimeMSec || 0 >= RequestCounter) ? null
                        : (double?)_dnsTimeMSec / RequestCounter;
                    break;
                case AvailablePartitionTestReportMetricType.DnsTime:
                    value = (double?)_dnsTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.FullConnectTimePerRequest:
                    value = (null == FullConnectTimeMSec || 0 >= RequestCounter) ? null
                        : (double?)FullConnectTimeMSec / RequestCounter;
                    break;
                case AvailablePartitionTestReportMetricType.FullConnectTime:
                    value = (double?)FullConnectTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.Hits:
                    // Matches the Hits case above: each record is one hit.
                    value = 1;
                    break;
                case AvailablePartitionTestReportMetricType.RequestCount:
                    value = _requestCounter;
                    break;
                case AvailablePartitionTestReportMetricType.LoadTimePerRequest:
                    value = (null == _loadTimeMSec || 0 >= RequestCounter) ? null
                        : (double?)_loadTimeMSec / RequestCounter;
                    break;
                case AvailablePartitionTestReportMetricType.LoadTime:
                    value = (double?)_loadTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.SslTimePerRequest:
                    value = null == _sslTimeMSec || 0 >= RequestCounter ? null
                        : (double?)_sslTimeMSec / RequestCounter;
                    break;
                case AvailablePartitionTestReportMetricType.SslTime:
                    value = (double?)_sslTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.ResponseTimePerRequest:
                    // For example, dns 10 plus wait 50 over 3 requests gives 60 / 3 = 20.
                    value = (double)ResponseTimeMSec / RequestCounter;
                    break;
                case AvailablePartitionTestReportMetricType.ResponseTime:
                    value = (double)ResponseTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.WaitTimePerRequest:
                    value = (null == _waitTimeMSec || 0 >= RequestCounter)
                        ? null
                        : (double?)_waitTimeMSec / RequestCounter;
                    break;
                case AvailablePartitionTestReportMetricType.WaitTime:
                    value = (double?)_waitTimeMSec;
                    break;
            }

            return value;
        }

        public object GetDimensionKey(FeederAlertGroupItemFilter filter,
            FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            // The AJAX URL dimension comes from the caller's delegate applied to this record, with
            // an empty string in place of null. Every other dimension comes from the parent's web
            // record and is null when either the parent or that record is missing.
            object value = null;
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.WebPageAjaxUrl:
                    value = delGenerateObject(this, filter) ?? string.Empty;
                    break;
                default:
                    value = _parent?.WebRecord?.GetDimensionKey(filter, delGenerateObject);
                    break;
            }

            return value;
        }

        /// <summary>
        /// True when any bit of the mask is set, so a combined mask such as StoreUrl | IsSsl tests
        /// for either bit.
        /// </summary>
        public bool GetFlags(Flags flags) => 0 < (_bitFlags & flags);

        /// <summary>
        /// Sets or clears exactly the bits in the mask and leaves the others as they were.
        /// </summary>
        public void SetFlags(Flags flags, bool add)
        {
            if (add) _bitFlags |= flags;
            else _bitFlags &= ~flags;
        }

        /// <summary>
        /// _referrer keeps the raw URL and _pageUrl the prepared one. The hash comes out of the
        /// same call, so text and hash stay in step. Site defaults to null, as when
        /// Read(JsonObject) calls this.
        /// </summary>
        public void SetPageUrl(string url, FeederGlimpseSite site = null)
        {
            _referrer = url;
            _pageUrl = GlimpseMatchDataFlyweight.PrepareUrlForHashDJB2(_referrer, site, out _pageUrlHashDJB2, 1000);
        }

        /// <summary>
        /// Changes only the text. The hash and _referrer keep their old values, so HasUrlData,
        /// Write and Equals still go by the old hash.
        /// </summary>
        public void SetPageUrlDirect(string url)
        {
            _pageUrl = url;
        }

        /// <summary>
        /// Drops the URL text when a hash exists and StoreUrl is off, the same case in which binary
        /// Write leaves the text out. Afterwards Key returns the empty string and HasUrlData is
        /// false.
        /// </summary>
        public void PrepareForCache()
        {
            if (0 < _pageUrlHashDJB2 && !StoreUrl) _pageUrl = null;
        }
    }
}
