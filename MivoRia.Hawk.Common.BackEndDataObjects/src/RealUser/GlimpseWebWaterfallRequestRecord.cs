/*
 * Holds one request from a real-user page-load waterfall: its timings, sizes, URL parts, request
 * flags, and the product, provider, product-type and zone ids it is tagged with. The record moves
 * through three formats that must stay in step: a versioned binary layout (Write and Read on
 * BinaryWriter and BinaryReader), a short-keyed JSON dictionary (the private Read and
 * Write(writer, useTrieForWaterfall)), and data-contract members. Report aggregation reads it
 * through GetDimensionKey, GetMetricValue and AggregateMeasurement, which rely on the summed
 * timing properties. The monitor methods render it as an HTML table row or as JSON text. Randomize
 * fills it with test values bounded by the static RandomizeParameter table, and gates some fields
 * on the record version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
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
    /// <summary>
    /// Records with a Version above 1 add the request type and the transfer size to the binary
    /// layout. Write, Read and Randomize all test the same 1 &lt; Version condition, so the three
    /// must change together.
    /// </summary>
    [DataContract]
    public class GlimpseWebWaterfallRequestRecord
    : BaseVersionedData,
      ICloneable,
      IEquatable<GlimpseWebWaterfallRequestRecord>,
      IInvalidInput,
      IJsonReaderDictionary,
      IJsonReaderWriter,
      IRandomize,
      IReportAggregationData,
      IReportDimensionData,
      IReportDimensionRegistered
    {
        // ReSharper disable MemberCanBePrivate.Global
        [Flags]
        public enum Flags
        {
            /// <summary>
            /// Each value is one bit, so any mix of the three fits in the low three bits of the
            /// single byte that Write stores and Read casts back to Flags.
            /// </summary>
            None          = 0,
            IsAsync       = 0x01,
            IsAjax        = 0x02,
            IsSsl         = 0x04,
        }

        /// <summary>
        /// Short JSON keys for the id lists. Read, Write and the trie-related branch in Write all
        /// use these same constants, so a renamed key stops earlier JSON from being read back.
        /// </summary>
        public const string JsonKeyProductIds          = "pi";
        public const string JsonKeyProductTypeIds      = "pti";
        public const string JsonKeyProviderIds         = "pv";
        public const string JsonKeyZoneIds             = "z";

        /// <summary>
        /// Public JSON keys. Read(IDictionary) also looks up ParameterUrlHost on its own to find
        /// the domain before the private Read runs.
        /// </summary>
        public const string ParameterAvailableWaterfallDataRequestType = "ty";
        public const string ParameterIsSsl = "pr";
        public const string ParameterStartTime = "st";
        public const string ParameterTransferSize = "ts";
        public const string ParameterUrlHost = "h";
        public const string ParameterUrlPath = "u";

        /// <summary>
        /// Returned by CurrentVersion. Any record whose Version is above 1 carries the request type
        /// and transfer size in binary form.
        /// </summary>
        public const byte CurrentVersionValue = 2;
        private const string ClassName = "GlimpseWebWaterfallRequestRecord";
        /// <summary>
        /// Each key is the class name, a dot and a member name, and it is the key given to the
        /// matching RandomizeParameter below.
        /// </summary>
        private const string RandomizeVersionKey = ClassName + "." + nameof(Version);
        private const string RandomizeCollectionCountKey      = ClassName + "." + nameof(DnsTimeMSec);

        private const string RandomizeCountProductIdsKey      = ClassName + ".CountProductIds";
        private const string RandomizeCountProductTypeIdsKey  = ClassName + ".CountProductTypeIds";
        private const string RandomizeCountProviderIdsKey     = ClassName + ".CountProviderIds";
        private const string RandomizeCountZoneIdsKey         = ClassName + ".CountZoneIds";
        private const string RandomizeDnsTimeMSecKey          = ClassName + "." + nameof(DnsTimeMSec);
        private const string RandomizeDurationTimeMSecKey     = ClassName + "." + nameof(DurationTimeMSec);
        private const string RandomizeFullConnectTimeMSecKey  = ClassName + ".FullConnectTimeMSec";
        private const string RandomizeHasPortNumberKey        = ClassName + ".HasPortNumber";
        private const string RandomizeHttpMethodKey           = ClassName + "." + nameof(HttpMethod);
        private const string RandomizeIsAjaxKey               = ClassName + "." + nameof(IsAjax);
        private const string RandomizeIsAsyncKey              = ClassName + "." + nameof(IsAsync);
        private const string RandomizeIsSslKey                = ClassName + "." + nameof(IsSsl);
        private const string RandomizeLoadTimeMSecKey         = ClassName + "." + nameof(LoadTimeMSec);
        private const string RandomizePortNumberKey           = ClassName + "." + nameof(PortNumber);
        private const string RandomizeProductIdsKey           = ClassName + ".ProductIds";
        private const string RandomizeProductTypeIdsKey       = ClassName + ".ProductTypeIds";
        private const string RandomizeProviderTypeIdsKey      = ClassName + ".ProviderTypeIds";
        private const string RandomizeRedirectTimeMSecKey     = ClassName + "." + nameof(RedirectTimeMSec);
        private const string RandomizeResponseSizeKey         = ClassName + "." + nameof(ResponseSize);
        private const string RandomizeSslTimeMSecKey          = ClassName + "." + nameof(SslTimeMSec);
        private const string RandomizeStartTimeMSecKey        = ClassName + "." + nameof(StartTimeMSec);
        private const string RandomizeSendSizeKey             = ClassName + "." + nameof(SendSize);
        private const string RandomizeTransferSizeKey         = ClassName + "." + nameof(TransferSize);
        private const string RandomizeUrlHostKey              = ClassName + "." + nameof(UrlHost);
        private const string RandomizeUrlPathKey              = ClassName + "." + nameof(UrlPath);
        private const string RandomizeWaitTimeMSecKey         = ClassName + "." + nameof(WaitTimeMSec);
        private const string RandomizeAvailableWaterfallDataRequestTypeKey = ClassName + "." + nameof(AvailableWaterfallDataRequestType);
        private const string RandomizeZoneIdsKey              = ClassName + ".ZoneIds";

        /// <summary>
        /// Upper bound in milliseconds (30000, i.e. 30 seconds) for every randomized timing: DNS,
        /// duration, connect, load, redirect, SSL, start and wait.
        /// </summary>
        private const int DefaultRandomizeMaxWaitTime = 30000;

        /// <summary>
        /// Versions are drawn from 1 to 30. A draw of 1 leaves out the request type and transfer
        /// size in Randomize and in the binary layout, and any higher draw fills them.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter
            (
                RandomizeVersionKey, 1, 30
            );
        /// <summary>
        /// Count ranges of 1 to 5. Randomize pairs each one with the matching 1 to 5000 id range in
        /// its RandomizeNumericList calls.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountProductIds =
            new RandomizeParameter(RandomizeCountProductIdsKey, 1, 5);
        private static readonly RandomizeParameter RandomizeCountProductTypeIds =
            new RandomizeParameter(RandomizeCountProductTypeIdsKey, 1, 5);
        private static readonly RandomizeParameter RandomizeCountProviderIds =
            new RandomizeParameter(RandomizeCountProviderIdsKey, 1, 5);
        private static readonly RandomizeParameter RandomizeCountZoneIds =
            new RandomizeParameter(RandomizeCountZoneIdsKey, 1, 5);
        /// <summary>
        /// A lower bound of 0 lets a timing draw be zero. Randomize turns any non-positive draw
        /// into null, so absent timings also get produced.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDnsTimeMSec =
            new RandomizeParameter(RandomizeDnsTimeMSecKey, 0, DefaultRandomizeMaxWaitTime);
        private static readonly RandomizeParameter RandomizeDurationTimeMSec =
            new RandomizeParameter(RandomizeDurationTimeMSecKey, 0, DefaultRandomizeMaxWaitTime);
        private static readonly RandomizeParameter RandomizeFullConnectTimeMSec =
            new RandomizeParameter(RandomizeFullConnectTimeMSecKey, 0, DefaultRandomizeMaxWaitTime);
        /// <summary>
        /// The value list holds four zeros and a single one. Randomize passes it to RandomBoolean
        /// to decide whether a port number is set at all.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasPortNumber =
            new RandomizeParameter(RandomizeHasPortNumberKey, new long[] { 0, 0, 0, 0, 1 });
        /// <summary>
        /// Only method values 0 and 1 are drawn. They are stored raw in _httpMethod and read back
        /// through the WinHttpMethod cast.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHttpMethod =
            new RandomizeParameter(RandomizeHttpMethodKey, 0, 1);
        private static readonly RandomizeParameter RandomizeIsAjax =
            new RandomizeParameter(RandomizeIsAjaxKey, 0, 1);
        private static readonly RandomizeParameter RandomizeIsAsync =
            new RandomizeParameter(RandomizeIsAsyncKey, 0, 1);
        private static readonly RandomizeParameter RandomizeIsSsl =
            new RandomizeParameter(RandomizeIsSslKey, 0, 1);
        private static readonly RandomizeParameter RandomizeLoadTimeMSec =
            new RandomizeParameter(RandomizeLoadTimeMSecKey, 0, DefaultRandomizeMaxWaitTime);
        /// <summary>
        /// Ports run from 1024 up to 65535, the top of the ushort range that _portNumber holds.
        /// </summary>
        private static readonly RandomizeParameter RandomizePortNumber =
            new RandomizeParameter(RandomizePortNumberKey, 1024, 65535);
        private static readonly RandomizeParameter RandomizeProductIds =
            new RandomizeParameter(RandomizeProductIdsKey, 1, 5000);
        private static readonly RandomizeParameter RandomizeProductTypeIds =
            new RandomizeParameter(RandomizeProductTypeIdsKey, 1, 5000);
        private static readonly RandomizeParameter RandomizeProviderIds =
            new RandomizeParameter(RandomizeProviderTypeIdsKey, 1, 5000);
        private static readonly RandomizeParameter RandomizeRedirectTimeMSec =
            new RandomizeParameter(RandomizeRedirectTimeMSecKey, 0, DefaultRandomizeMaxWaitTime);
        /// <summary>
        /// Response sizes start at 1, while send sizes start at 0, and a 0 send size becomes null
        /// in Randomize.
        /// </summary>
        private static readonly RandomizeParameter RandomizeResponseSize =
            new RandomizeParameter(RandomizeResponseSizeKey, 1, 4000000);
        private static readonly RandomizeParameter RandomizeSslTimeMSec =
            new RandomizeParameter(RandomizeSslTimeMSecKey, 0, DefaultRandomizeMaxWaitTime);
        private static readonly RandomizeParameter RandomizeStartTimeMSec =
            new RandomizeParameter(RandomizeStartTimeMSecKey, 0, DefaultRandomizeMaxWaitTime);
        private static readonly RandomizeParameter RandomizeSendSize =
            new RandomizeParameter(RandomizeSendSizeKey, 0, 3000000);
        /// <summary>
        /// The unsigned bounds match the uint? type of _transferSize, so the full unsigned range
        /// can be drawn.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTransferSize =
            new RandomizeParameter(RandomizeTransferSizeKey, 1U, uint.MaxValue);
        /// <summary>
        /// Lowercase alphanumeric strings of 8 to 16 characters. Randomize prefixes the path with
        /// '/' so that PageUrl joins host and path correctly.
        /// </summary>
        private static readonly RandomizeParameter RandomizeUrlHost =
            new AlphaNumericStringRandomizeParameter(RandomizeUrlHostKey, RandomizeStringCase.LowerCase, 8, 16);
        private static readonly RandomizeParameter RandomizeUrlPath =
            new AlphaNumericStringRandomizeParameter(RandomizeUrlPathKey, RandomizeStringCase.LowerCase, 8, 16);
        private static readonly RandomizeParameter RandomizeWaitTimeMSec =
            new RandomizeParameter(RandomizeWaitTimeMSecKey, 0, DefaultRandomizeMaxWaitTime);
        /// <summary>
        /// Request types are drawn from 1 to 4 and never 0, because the binary layout uses 0 to
        /// mean null.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAvailableWaterfallDataRequestType =
            new RandomizeParameter(RandomizeAvailableWaterfallDataRequestTypeKey, 1, 4);
        private static readonly RandomizeParameter RandomizeZoneIds =
            new RandomizeParameter(RandomizeZoneIdsKey, 1, 5000);
        /// <summary>
        /// Backing bits for IsAjax, IsAsync and IsSsl, which are read and written through GetFlags
        /// and SetFlags.
        /// </summary>
        private Flags _bitFlags;
        private int? _dnsTimeMSec;
        private int? _durationTimeMSec;
        private int? _connectTimeMSec;
        private int? _httpMethod;
        private int? _loadTimeMSec;
        private ushort? _portNumber;
        private int? _redirectTimeMSec;
        private int? _responseSize;
        private int? _sendSize;
        private int? _sslTimeMSec;
        /// <summary>
        /// Not nullable, unlike the other timings. It is always written in both binary and JSON and
        /// defaults to 0.
        /// </summary>
        private int  _startTimeMSec;
        private uint? _transferSize;
        private string _urlHost;
        private string _urlPath;
        private int? _waitTimeMSec;
        private AvailableWaterfallDataRequestType? _availableWaterfallDataRequestType;
        /// <summary>
        /// The id lists may be null. The HTML monitor treats a null list as an empty cell, and the
        /// copy constructor and setters store the list reference itself.
        /// </summary>
        private List<int> _productIds;
        private List<int> _productTypeIds;
        private List<int> _providerIds;
        private List<int> _zoneIds;
        /// <summary>
        /// Set to true by the JSON Read and to false by the binary Read. While either compared
        /// record has it set, Equals returns true without comparing any fields. The copy
        /// constructor leaves it false.
        /// </summary>
        private bool _readFromJson = false;
        // ReSharper restore MemberCanBePrivate.Global

        [IgnoreDataMember]
        public Flags BitFlags
        {
            // Excluded from data-contract serialization. The three flags travel instead as the
            // IsAjax, IsAsync and IsSsl boolean members.
            get => _bitFlags;
            set => _bitFlags = value;
        }

        /// <summary>
        /// JSON key "fc". Counted in both FirstByteTimeMSec and ServerResponseTimeMSec.
        /// </summary>
        [DataMember]
        public int? ConnectTimeMSec
        {
            get => _connectTimeMSec;
            set => _connectTimeMSec = value;
        }
        /// <summary>
        /// JSON key "dn". Counted only in FirstByteTimeMSec.
        /// </summary>
        [DataMember]
        public int? DnsTimeMSec
        {
            get => _dnsTimeMSec;
            set => _dnsTimeMSec = value;
        }

        /// <summary>
        /// Sum of DNS, connect, SSL and wait, skipping nulls: DNS 10, connect 20, SSL null and wait
        /// 30 give 60. It is null only when all four are null, and without a DataMember it is
        /// recomputed on each read rather than serialized.
        /// </summary>
        public int? FirstByteTimeMSec => GetSummedTimingMSec(_dnsTimeMSec, _connectTimeMSec, _sslTimeMSec, _waitTimeMSec);

        [DataMember]
        public int? DurationTimeMSec
        {
            get => _durationTimeMSec;
            set => _durationTimeMSec = value;
        }

        /// <summary>
        /// In JSON an Ajax request is marked by the mere presence of the "ia" entry, whatever its
        /// value.
        /// </summary>
        [DataMember]
        public bool IsAjax
        {
            get => GetFlags(Flags.IsAjax);
            set => SetFlags(Flags.IsAjax, value);
        }

        /// <summary>
        /// In JSON this is the value of the "ia" entry, which Write emits only for Ajax requests.
        /// Reading "ia" sets IsAjax in every case and sets IsAsync only when the value is true.
        /// </summary>
        [DataMember]
        public bool IsAsync
        {
            get => GetFlags(Flags.IsAsync);
            set => SetFlags(Flags.IsAsync, value);
        }

        /// <summary>
        /// JSON key "pr". It selects "https" over "http" in PageUrl, and the JSON Read only ever
        /// sets it and never clears it.
        /// </summary>
        [DataMember]
        public bool IsSsl
        {
            get => GetFlags(Flags.IsSsl);
            set => SetFlags(Flags.IsSsl, value);
        }

        [DataMember]
        public int? LoadTimeMSec
        {
            get => _loadTimeMSec;
            set => _loadTimeMSec = value;
        }

        /// <summary>
        /// Appears in PageUrl as ":" plus the number only when it has a value.
        /// </summary>
        [DataMember]
        public ushort? PortNumber
        {
            get => _portNumber;
            set => _portNumber = value;
        }

        [DataMember]
        public int? RedirectTimeMSec
        {
            get => _redirectTimeMSec;
            set => _redirectTimeMSec = value;
        }

        [DataMember]
        public int? ResponseSize
        {
            get => _responseSize;
            set => _responseSize = value;
        }

        [DataMember]
        public int? SendSize
        {
            get => _sendSize;
            set => _sendSize = value;
        }

        /// <summary>
        /// Sum of connect, SSL, wait and load, skipping nulls: connect 20, SSL null, wait 30 and
        /// load 40 give 90.
        /// </summary>
        public int? ServerResponseTimeMSec => GetSummedTimingMSec(_connectTimeMSec, _sslTimeMSec, _waitTimeMSec, _loadTimeMSec);

        [DataMember]
        public int? SslTimeMSec
        {
            get => _sslTimeMSec;
            set => _sslTimeMSec = value;
        }

        /// <summary>
        /// JSON key "st". Written first after the base data in the binary layout.
        /// </summary>
        [DataMember]
        public int StartTimeMSec
        {
            get => _startTimeMSec;
            set => _startTimeMSec = value;
        }

        [DataMember]
        public uint? TransferSize
        {
            get => _transferSize;
            set => _transferSize = value;
        }

        /// <summary>
        /// Sum of wait and load, skipping nulls: wait 30 and load 40 give 70. Wait alone is
        /// reported as the wait-to-send metric.
        /// </summary>
        public int? WaitReceiveTimeMSec => GetSummedTimingMSec(_waitTimeMSec, _loadTimeMSec);

        [DataMember]
        public int? WaitTimeMSec
        {
            get => _waitTimeMSec;
            set => _waitTimeMSec = value;
        }

        /// <summary>
        /// Stored as a byte in binary form, where null becomes 0 and 0 reads back as null.
        /// </summary>
        [DataMember]
        public AvailableWaterfallDataRequestType? AvailableWaterfallDataRequestType
        {
            get => _availableWaterfallDataRequestType;
            set => _availableWaterfallDataRequestType = value;
        }

        /// <summary>
        /// Exposes the raw nullable value of the same field that HttpMethod casts.
        /// </summary>
        [DataMember]
        public int? Method
        {
            get => _httpMethod;
            set => _httpMethod = value;
        }

        /// <summary>
        /// A null _httpMethod reads as WinHttpMethod value 0. The setter always stores a value, so
        /// it cannot restore null.
        /// </summary>
        [DataMember]
        public WinHttpMethod HttpMethod
        {
            get => (WinHttpMethod)_httpMethod.GetValueOrDefault();
            set => _httpMethod = (int)value;
        }

        /// <summary>
        /// The getter and setter pass the list reference through, so a caller that changes the
        /// returned list changes this record.
        /// </summary>
        [DataMember]
        public List<int> Products
        {
            get => _productIds;
            set => _productIds = value;
        }

        [DataMember]
        public List<int> ProductTypes
        {
            get => _productTypeIds;
            set => _productTypeIds = value;
        }
        [DataMember]
        public List<int> Providers
        {
            get => _providerIds;
            set => _providerIds = value;
        }

        [DataMember]
        public List<int> Zones
        {
            get => _zoneIds;
            set => _zoneIds = value;
        }

        [DataMember]
        public string UrlHost
        {
            get => _urlHost;
            // Setting the property goes through ConfigParameter.SetMember with 255 and the
            // randomize key. Read, Randomize and Clear assign _urlHost directly and skip that
            // call.
            set => ConfigParameter.SetMember(ref _urlHost, value, 255, RandomizeUrlHostKey);
        }

        [DataMember]
        public string UrlPath
        {
            get => _urlPath;
            // Same setter pattern as UrlHost. Randomize stores a path that starts with '/'.
            set => ConfigParameter.SetMember(ref _urlPath, value, 255, RandomizeUrlPathKey);
        }

        /// <summary>
        /// Reports CurrentVersionValue (2) to the base versioning.
        /// </summary>
        public override byte CurrentVersion => CurrentVersionValue;

        // IInvalidInput implementation

        public bool                 HasInvalidInput   { get; set; }
        /// <summary>
        /// Every GlimpseDetailsRecord validator called from the JSON Read receives this record.
        /// Clear resets HasInvalidInput but leaves InvalidDataLabel as it is.
        /// </summary>
        public string               InvalidDataLabel  { get; set; }

        // IReportDimensionData implementation

        public string LabelPrefix { get; } = "web-request";

        // IReportDimensionRegistered implementation

        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            // Builds a new list on each call. It holds the three URL dimensions this record
            // answers itself in GetDimensionKey, followed by the details record's dimensions; an
            // empty GlimpseDetailsRecord supplies them when DetailsRecord is null.
            get
            {
                var result = new List<AvailableLightCustomReportNonDateKey>
                {
                    AvailableLightCustomReportNonDateKey.DomainHost,
                    AvailableLightCustomReportNonDateKey.DomainUrl,
                    AvailableLightCustomReportNonDateKey.DomainUrlNoQuery,
                };
                result.AddRange((DetailsRecord ?? new GlimpseDetailsRecord()).RegisteredDimensions);
                return result;
            }
        }

        /// <summary>
        /// A new list of 16 metrics on each call. Each one has a case in both GetMetricValue and
        /// AggregateMeasurement, so a metric added here needs a case in both.
        /// </summary>
        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics => new List<AvailablePartitionTestReportMetricType>
        {
            AvailablePartitionTestReportMetricType.RealUserWaterfallDownloadSizeAvg,
            AvailablePartitionTestReportMetricType.RealUserWaterfallDownloadSizeMax,
            AvailablePartitionTestReportMetricType.RealUserWaterfallDownloadSizeSum,
            AvailablePartitionTestReportMetricType.RealUserWaterfallDownloadSizeMin,
            AvailablePartitionTestReportMetricType.RealUserWaterfallTimeConnectAvg,
            AvailablePartitionTestReportMetricType.RealUserWaterfallTimeDnsAvg,
            AvailablePartitionTestReportMetricType.RealUserWaterfallFailCount,
            AvailablePartitionTestReportMetricType.RealUserWaterfallSuccessCount,
            AvailablePartitionTestReportMetricType.RealUserWaterfallTimeLoadAvg,
            AvailablePartitionTestReportMetricType.RealUserWaterfallTimeRedirectAvg,
            AvailablePartitionTestReportMetricType.RealUserWaterfallTimeServerResponseAvg,
            AvailablePartitionTestReportMetricType.RealUserWaterfallTimeSslAvg,
            AvailablePartitionTestReportMetricType.RealUserWaterfallTimeTimeToFirstByteAvg,
            AvailablePartitionTestReportMetricType.RealUserWaterfallTimeDurationAvg,
            AvailablePartitionTestReportMetricType.RealUserWaterfallTimeWaitToReceiveAvg,
            AvailablePartitionTestReportMetricType.RealUserWaterfallTimeWaitToSendAvg
        };

        // IReportAggregationData implementation

        public GlimpseDetailsRecord DetailsRecord { get; set; }

        public string PageUrl
        {
            get
            {
                string result = "http" + (IsSsl ? "s" : string.Empty) + "://" + _urlHost
                                + (_portNumber.HasValue ? ":" + _portNumber : string.Empty) + _urlPath;
                return result;
            }
        }

        /// <summary>
        /// Leaves every field at its default: null strings and lists, no flags, and a start time of
        /// 0.
        /// </summary>
        public GlimpseWebWaterfallRequestRecord()
        {
        }

        /// <summary>
        /// Copies the base data and every backing field. The id lists are shared by reference
        /// rather than duplicated, and DetailsRecord, HasInvalidInput, InvalidDataLabel and the
        /// JSON-read marker are not copied.
        /// </summary>
        public GlimpseWebWaterfallRequestRecord(GlimpseWebWaterfallRequestRecord other)
        : base(other)
        {
            _dnsTimeMSec = other._dnsTimeMSec;
            _durationTimeMSec = other._durationTimeMSec;
            _connectTimeMSec = other._connectTimeMSec;
            _httpMethod = other._httpMethod;
            _bitFlags = other._bitFlags;
            _loadTimeMSec = other._loadTimeMSec;
            _portNumber = other._portNumber;
            _productIds = other._productIds;
            _productTypeIds = other._productTypeIds;
            _providerIds = other._providerIds;
            _redirectTimeMSec = other._redirectTimeMSec;
            _responseSize = other._responseSize;
            _sslTimeMSec = other._sslTimeMSec;
            _startTimeMSec = other._startTimeMSec;
            _sendSize = other._sendSize;
            _transferSize = other._transferSize;
            _urlHost = other._urlHost;
            _urlPath = other._urlPath;
            _waitTimeMSec = other._waitTimeMSec;
            _availableWaterfallDataRequestType = other._availableWaterfallDataRequestType;
            _zoneIds = other._zoneIds;
        }

        /// <summary>
        /// Builds a record from one JSON request entry, then replaces its zone list and derives its
        /// product, provider and product-type lists from the given feeder entries.
        /// </summary>
        public GlimpseWebWaterfallRequestRecord
        (   string     domain,
            IDictionary<string, JsonObject>     content,
		    List<int> zones,
            ICollection<FeederGlimpseProviderProduct> providers
        )
        {
            // Reads first, so the zones and providers below take precedence over any "z", "pi",
            // "pv" and "pti" values in content. An "h" entry in content replaces the domain
            // argument.
            Read(domain, content);

            // When the zone list contains this id, the same -2 is added to each of the three
            // derived id lists.
            const int zoneAllConnectionTypesId = -2;

            // A null zones argument keeps whatever zone list the JSON supplied.
            if (null != zones)
                _zoneIds = zones;

            // Each provider contributes its Id as a product id, plus its ProviderId and its
            // ProviderTypeId. The HashSets collapse duplicates, so two providers sharing
            // ProviderId 7 yield a single 7, and an empty collection yields empty lists rather
            // than null.
            if (null != providers)
            {
                HashSet<int> productIds = new HashSet<int>();
                HashSet<int> providerIds = new HashSet<int>();
                HashSet<int> producttypeIds = new HashSet<int>();
                foreach (var provider in providers)
                {
                    productIds.Add(provider.Id);
                    providerIds.Add(provider.ProviderId);
                    producttypeIds.Add(provider.ProviderTypeId);
                }

                // Worked case: zones [-2, 5] and one provider with Id 11, ProviderId 7 and
                // ProviderTypeId 3 give products {11, -2}, providers {7, -2} and product types {3,
                // -2}.
                if
                (   (null != _zoneIds) &&
                    (
                        _zoneIds.Contains(zoneAllConnectionTypesId)
                    )
                )
                {
                    productIds.Add(zoneAllConnectionTypesId);
                    providerIds.Add(zoneAllConnectionTypesId);
                    producttypeIds.Add(zoneAllConnectionTypesId);
                }
                // ToList on a HashSet does not promise any particular element order.
                _productIds = productIds.ToList();
                _providerIds = providerIds.ToList();
                _productTypeIds = producttypeIds.ToList();
            }
        }

        /// <summary>
        /// Forwards to RandomizeUtility.GetVersionParameters with this class's CurrentVersionValue
        /// and its version randomize key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters
        (   byte version
        ,   IDictionary<string, RandomizeParameter> parameters
        )
        {
            var result = RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
            return result;
        }

        /// <summary>
        /// Adds the non-null values and returns null when the array is null, empty or all null.
        /// Zero still counts, so (null, 0) gives 0 while (null, null) gives null, and (null, 20,
        /// 30) gives 50.
        /// </summary>
        public static int? GetSummedTimingMSec(params int?[] values)
        {
            int? result = null;
            int valuesLength = values?.Length ?? 0;
            for (int valuesIndex = 0; valuesIndex < valuesLength; valuesIndex++)
            {
                int? value = values[valuesIndex];
                if (null != value)
                    result = result.GetValueOrDefault() + value.Value;
            }
            return result;
        }

        /// <summary>
        /// Built on the copy constructor, so the clone shares the original's id list instances.
        /// </summary>
        public object Clone()
        {
            return new GlimpseWebWaterfallRequestRecord(this);
        }

        /// <summary>
        /// Compares the base data, each scalar and string field, and the four id lists through
        /// ObjectUtility.Equals. The check is skipped entirely, and true returned, when either
        /// record was last filled from JSON.
        /// </summary>
        public bool Equals(GlimpseWebWaterfallRequestRecord other)
        {
            bool jsonRead = (_readFromJson || other._readFromJson);
            bool result = jsonRead
                          || (base.Equals(other)
                              && _dnsTimeMSec == other._dnsTimeMSec
                              && _durationTimeMSec == other._durationTimeMSec
                              && _connectTimeMSec == other._connectTimeMSec
                              && _httpMethod.Equals(other._httpMethod)
                              && _bitFlags.Equals(other._bitFlags)
                              && _loadTimeMSec == other._loadTimeMSec
                              && _portNumber == other._portNumber
                              && _redirectTimeMSec == other._redirectTimeMSec
                              && _responseSize == other._responseSize
                              && _sslTimeMSec == other._sslTimeMSec
                              && (_startTimeMSec.Equals(other._startTimeMSec))
                              && _sendSize == other._sendSize
                              && _transferSize == other._transferSize
                              && string.Equals(_urlHost, other._urlHost)
                              && string.Equals(_urlPath, other._urlPath)
                              && _waitTimeMSec == other._waitTimeMSec
                              && _availableWaterfallDataRequestType.Equals(other._availableWaterfallDataRequestType)
                              && ObjectUtility.Equals(_productIds, other._productIds)
                              && ObjectUtility.Equals(_productTypeIds, other._productTypeIds)
                              && ObjectUtility.Equals(_providerIds, other._providerIds)
                              && ObjectUtility.Equals(_zoneIds, other._zoneIds)
                             );
            return result;
        }

        /// <summary>
        /// Appends this record's fields after the base data in a fixed order. Read consumes them in
        /// the same order, so any added field must go in the same position in both methods, and
        /// only behind a version check.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(_startTimeMSec);
            writer.WriteVarString1(_urlHost);
            writer.WriteVarString1(_urlPath);
            writer.WriteNullable(_portNumber);
            writer.WriteNullable(_httpMethod);
            // All the flag bits fit in one byte.
            writer.Write((byte) _bitFlags);
            writer.WriteNullable(_dnsTimeMSec);
            writer.WriteNullable(_connectTimeMSec);
            writer.WriteNullable(_sslTimeMSec);
            writer.WriteNullable(_waitTimeMSec);
            writer.WriteNullable(_loadTimeMSec);
            writer.WriteNullable(_redirectTimeMSec);
            writer.WriteNullable(_durationTimeMSec);
            writer.WriteNullable(_responseSize);
            writer.WriteNullable(_sendSize);
            writer.WriteIntCollection2(_productIds);
            writer.WriteIntCollection2(_productTypeIds);
            writer.WriteIntCollection2(_providerIds);
            writer.WriteIntCollection2(_zoneIds);

            // Uses Version as it stands on this record. Versions 1 and below stop before the
            // request type and transfer size.
            int version = Version;
            if (1 < version)
            {
                // A null request type is written as 0, which Read maps back to null.
                writer.Write((byte)(_availableWaterfallDataRequestType ?? 0));
                writer.WriteNullable(_transferSize);
            }

            // Closes the record after the version-dependent fields, so the end-of-record marker
            // always comes last.
            writer.WriteEndOfRecord();
        }

        /// <summary>
        /// Mirrors Write field for field. The base data is read first so that Version is available
        /// for the check further down.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            // Marks the record as binary-sourced so that Equals compares its fields again.
            _readFromJson = false;
            base.Read(reader);
            _startTimeMSec = reader.ReadInt32();
            reader.ReadVarString1(ref _urlHost);
            reader.ReadVarString1(ref _urlPath);
            reader.ReadNullable(out _portNumber);
            reader.ReadNullable(out _httpMethod);
            _bitFlags = (Flags) reader.ReadByte();
            reader.ReadNullable(out _dnsTimeMSec);
            reader.ReadNullable(out _connectTimeMSec);
            reader.ReadNullable(out _sslTimeMSec);
            reader.ReadNullable(out _waitTimeMSec);
            reader.ReadNullable(out _loadTimeMSec);
            reader.ReadNullable(out _redirectTimeMSec);
            reader.ReadNullable(out _durationTimeMSec);
            reader.ReadNullable(out _responseSize);
            reader.ReadNullable(out _sendSize);
            _productIds = reader.ReadIntList2();
            _productTypeIds = reader.ReadIntList2();
            _providerIds = reader.ReadIntList2();
            _zoneIds = reader.ReadIntList2();

            int version = Version;
            if (1 < version)
            {
                byte requestType = reader.ReadByte();
                // Byte 0 becomes null and any other byte is cast to the enum, so byte 3 yields
                // request type 3.
                _availableWaterfallDataRequestType = 0 < requestType ? (AvailableWaterfallDataRequestType?)requestType : null;
                reader.ReadNullable(out _transferSize);
            }
            reader.ReadEndOfRecord();
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // Takes the domain from the "h" entry and falls back to null when it is absent.
            string domain = (reader.TryGetValue(ParameterUrlHost, out var urlHost) ? urlHost.StringObject : null);
            Read(domain, reader);
        }

        /// <summary>
        /// Fills fields only for the keys present in content and never clears the others, so absent
        /// keys keep earlier values. Timing and size values pass through the GlimpseDetailsRecord
        /// validators, each with a label and this record.
        /// </summary>
        private void Read(string domain, IDictionary<string, JsonObject> content)
        {
            // Sets the marker that makes Equals return true.
            _readFromJson = true;
            // The domain is stored first, and a later "h" entry replaces it.
            _urlHost = domain;
            if (content.TryGetValue("fc", out var valueJson))
                _connectTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(valueJson, "connect", this);
            if (content.TryGetValue("dn", out valueJson))
                _dnsTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(valueJson, "dns", this);
            if (content.TryGetValue("dr", out valueJson))
                _durationTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(valueJson, "duration", this);
            // The method is cast from the JSON integer without a validator.
            if (content.TryGetValue("md", out valueJson))
                _httpMethod = (int)valueJson.IntegerObject;
            // Any "ia" value means Ajax, and only true also means async: "ia": false gives Ajax
            // without async, and a missing "ia" leaves both flags as they were.
            bool? ia = null;
            if (content.TryGetValue("ia", out valueJson))
                ia = valueJson.BooleanObject;
            if (null != ia)
            {
                IsAjax = true;
                if (ia.Value)
                    IsAsync = true;
            }
            // Only a true value changes anything, because the flag is set but never cleared here.
            if (content.TryGetValue(ParameterIsSsl, out valueJson) && valueJson.BooleanObject)
                IsSsl = true;
            if (content.TryGetValue("ld", out valueJson))
                _loadTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(valueJson, "load", this);
            if (content.TryGetValue("pt", out valueJson))
                _portNumber = GlimpseDetailsRecord.ValidateUShortNullable(valueJson, "port", this);
            // Non-array values for the id keys are ignored and leave the existing list in place.
            if (content.TryGetValue(JsonKeyProductIds, out valueJson) && valueJson.IsArray)
                _productIds = valueJson.ArrayObject.Select(x => (int)x.IntegerObject).ToList();
            if (content.TryGetValue(JsonKeyProductTypeIds, out valueJson) && valueJson.IsArray)
                _productTypeIds = valueJson.ArrayObject.Select(x => (int)x.IntegerObject).ToList();
            if (content.TryGetValue(JsonKeyProviderIds, out valueJson) && valueJson.IsArray)
                _providerIds = valueJson.ArrayObject.Select(x => (int)x.IntegerObject).ToList();
            if (content.TryGetValue("rd", out valueJson))
                _redirectTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(valueJson, "redirect", this);
            if (content.TryGetValue("rs", out valueJson))
                _responseSize = GlimpseDetailsRecord.ValidateIntNullable(valueJson, "response-size", this);
            if (content.TryGetValue("ss", out valueJson))
                _sendSize = GlimpseDetailsRecord.ValidateIntNullable(valueJson, "send-size", this);
            if (content.TryGetValue("ssl", out valueJson))
                _sslTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(valueJson, "ssl", this);
            // The start time uses the non-nullable ValidateInt, which matches the plain int field.
            if (content.TryGetValue(ParameterStartTime, out valueJson))
                _startTimeMSec = GlimpseDetailsRecord.ValidateInt(valueJson, "time-start", this);
            if (content.TryGetValue(ParameterTransferSize, out valueJson))
                _transferSize = GlimpseDetailsRecord.ValidateUInt(valueJson, "transfer-size", this);
            if (content.TryGetValue(ParameterUrlHost, out valueJson))
                _urlHost = valueJson.StringObject;
            if (content.TryGetValue(ParameterUrlPath, out valueJson))
                _urlPath = valueJson.StringObject;
            if (content.TryGetValue("wt", out valueJson))
                _waitTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(valueJson, "wait", this);
            // When the key is present but the validator yields null, the type falls back to
            // SparseAndGlimpse.
            if (content.TryGetValue(ParameterAvailableWaterfallDataRequestType, out valueJson))
                _availableWaterfallDataRequestType = (AvailableWaterfallDataRequestType) Enum.ToObject
                    (
                        typeof(AvailableWaterfallDataRequestType), GlimpseDetailsRecord.ValidateIntNullable
                        (
                            valueJson, "available-waterfall-data-request-type", this
                        ) ?? (int)MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableWaterfallDataRequestType.SparseAndGlimpse
                    );
            if (content.TryGetValue(JsonKeyZoneIds, out valueJson) && valueJson.IsArray)
                _zoneIds = valueJson.ArrayObject.Select(x => (int)x.IntegerObject).ToList();
        }

        /// <summary>
        /// Uses the full form, which includes the host and all four id lists.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            Write(writer, false);
        }

        /// <summary>
        /// Emits the same keys that the private Read accepts. When useTrieForWaterfall is true, the
        /// host and id lists are left to the trie.
        /// </summary>
        public void Write(IDictionary<string, JsonObject> writer, bool useTrieForWaterfall)
        {
            JsonSerializationBuilder.Create(writer)
                                     .AddEntry(ParameterStartTime, _startTimeMSec)
                                     .AddEntry(ParameterUrlPath, _urlPath)
                                     .AddEntry("pt", _portNumber)
                                     .AddEntry("md", _httpMethod)
                                     .AddEntry(ParameterIsSsl, IsSsl)
                                     .AddEntry("dn", _dnsTimeMSec)
                                     .AddEntry("fc", _connectTimeMSec)
                                     .AddEntry("ssl", _sslTimeMSec)
                                     .AddEntry("wt", _waitTimeMSec)
                                     .AddEntry("ld", _loadTimeMSec)
                                     .AddEntry("rd", _redirectTimeMSec)
                                     .AddEntry("dr", _durationTimeMSec)
                                     .AddEntry("rs", _responseSize)
                                     .AddEntry("ss", _sendSize)
                                     .AddEntry(ParameterTransferSize, _transferSize)
                                     .AddEntry(ParameterAvailableWaterfallDataRequestType, (int?)_availableWaterfallDataRequestType);

            // WaterfallTrie for bulk metadata read/write is capable of storing Host and Zones, while the JsonObject.Read
            // for waterfall data can not store them.
            // Hence, GlimpseWebWaterfallRequestRecord.Write should not save host and zones if the caller desires to use a WaterfallTrie.
            if (!useTrieForWaterfall)
            {
                JsonSerializationBuilder.Create(writer)
                                         .AddEntry(ParameterUrlHost, _urlHost)
                                         .AddEntry(JsonKeyProductIds, _productIds)
                                         .AddEntry(JsonKeyProductTypeIds, _productTypeIds)
                                         .AddEntry(JsonKeyProviderIds, _providerIds)
                                         .AddEntry(JsonKeyZoneIds, _zoneIds);
            }
            // "ia" is written only for Ajax requests, and its value carries IsAsync, which matches
            // how Read decodes it.
            if (IsAjax)
                writer["ia"] = IsAsync ? JsonObject.Json_true : JsonObject.Json_false;
        }

        /// <summary>
        /// Returns the same text as GetMonitorContent for every format.
        /// </summary>
        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            return GetMonitorContent(format);
        }

        /// <summary>
        /// Only the Html and Json formats produce output, and every other format yields an empty
        /// string.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            if (MonitorFormat.Html == format)
                return GetHtmlMonitorContent();
            if (MonitorFormat.Json == format)
                return GetJsonMonitorContent();
            return string.Empty;
        }

        public override string GetMonitorHeader(MonitorFormat format)
        {
            // Emits 19 header cells in the same order as the 19 cells of GetHtmlMonitorContent, so
            // a column added here needs a matching cell there.
            if (MonitorFormat.Html == format)
            {
                var result = new HtmlWriter();
                result.Table().Tr()
                      .Th("Start<br/>Time<br/>(msec)")
                      .Th("URL")
                      .Th("HTTP<br/>Method")
                      .Th("Flags")
                      .Th("DNS<br/>Time<br/>(msec)")
                      .Th("Connect<br/>Time<br/>(msec)")
                      .Th("SSL<br/>Time<br/>(msec)")
                      .Th("Wait<br/>Time<br/>(msec)")
                      .Th("Load<br/>Time<br/>(msec)")
                      .Th("Redirect<br/>Time<br/>(msec)")
                      .Th("Duration<br/>Time<br/>(msec)")
                      .Th("Response<br/>Size")
                      .Th("Send<br/>Size")
                      .Th("Transfer<br/>Size")
                      .Th("Waterfall<br/>Data<br/>Request<br/>Type")
                      .Th("Product<br/>IDs")
                      .Th("Provider<br/>IDs")
                      .Th("Product<br/>Type<br/>IDs")
                      .Th("Zone<br/>IDs")
                      .TrEnd();

                return result.ToString();
            }
            return string.Empty;
        }

        private string GetHtmlMonitorContent()
        {
            var result = new HtmlWriter();
            // The first 15 cells hold scalar values in header order, and the final Td() opens the
            // product-id cell, which is filled below.
            result.Tr()
                  .Td(_startTimeMSec)
                  .Td(PageUrl)
                  .Td((WinHttpMethod)_httpMethod.GetValueOrDefault())
                  .Td(EnumerationUtility.GetBitFlagsString<Flags>((long)_bitFlags, false, true))
                  .Td(_dnsTimeMSec)
                  .Td(_connectTimeMSec)
                  .Td(_sslTimeMSec)
                  .Td(_waitTimeMSec)
                  .Td(_loadTimeMSec)
                  .Td(_redirectTimeMSec)
                  .Td(_durationTimeMSec)
                  .Td(_responseSize)
                  .Td(_sendSize)
                  .Td(_transferSize)
                  .Td(_availableWaterfallDataRequestType)
                  .Td();

            // The same counter serves all four id lists in turn. A null list counts as zero and
            // leaves an empty cell.
            int productIdsCount = _productIds?.Count ?? 0;
            // Line breaks separate the anchors inside a single cell.
            for (int index = 0; index < productIdsCount; index++)
            {
                if (0 < index)
                    result.Br();
                // Each id is rendered as an anchor obtained from the matching feeder job
                // singleton, here the product job.
                result.Append(FeederGlimpseProviderProductJob.Instance.GetMonitorAnchor(_productIds[index]));
            }
            result.TdEnd().Td();
            productIdsCount = _providerIds?.Count ?? 0;
            for (int index = 0; index < productIdsCount; index++)
            {
                if (0 < index)
                    result.Br();
                result.Append(FeederGlimpseProviderJob.Instance.GetMonitorAnchor(_providerIds[index]));
            }
            result.TdEnd().Td();
            productIdsCount = _productTypeIds?.Count ?? 0;
            for (int index = 0; index < productIdsCount; index++)
            {
                if (0 < index)
                    result.Br();
                result.Append(FeederGlimpseProviderTypeJob.Instance.GetMonitorAnchor(_productTypeIds[index]));
            }
            result.TdEnd().Td();
            productIdsCount = _zoneIds?.Count ?? 0;
            for (int index = 0; index < productIdsCount; index++)
            {
                if (0 < index)
                    result.Br();
                result.Append(FeederContentZoneJob.Instance.GetMonitorAnchor(_zoneIds[index]));
            }
            result.TdEnd().TrEnd();

            return result.ToString();
        }

        /// <summary>
        /// The host, port and path appear only as the combined PageUrl, and the id lists are
        /// omitted. A null request type is reported as 0.
        /// </summary>
        private string GetJsonMonitorContent()
        {
            return JsonSerializationBuilder.Create()
                                           .AddEntry("StartTime", _startTimeMSec)
                                           .AddEntry("HttpMethod", _httpMethod)
                                           .AddEntry("Flags", (int)_bitFlags)
                                           .AddEntry("URL", PageUrl)
                                           .AddEntry("DnsTime", _dnsTimeMSec)
                                           .AddEntry("ConnectTime", _connectTimeMSec)
                                           .AddEntry("SSLTime", _sslTimeMSec)
                                           .AddEntry("Wait-Time", _waitTimeMSec)
                                           .AddEntry("LoadTime", _loadTimeMSec)
                                           .AddEntry("RedirectTime", _redirectTimeMSec)
                                           .AddEntry("DurationTime", _durationTimeMSec)
                                           .AddEntry("ResponseSize", _responseSize)
                                           .AddEntry("SendSize", _sendSize)
                                           .AddEntry("TransferSize", _transferSize)
                                           .AddEntry("AvailableWaterfallDataRequestType", (int)_availableWaterfallDataRequestType.GetValueOrDefault())
                                           .ToString();
        }

        /// <summary>
        /// Clears everything except Version and then draws each member, so a member that is not
        /// drawn, such as the port, IsAsync or the version-2 fields, keeps its cleared value.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();
            // The version is drawn first because the version-2 fields at the end depend on it.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
            // Non-positive draws become null, and this applies to every nullable timing and size
            // below.
            if (0 >= _dnsTimeMSec)
                _dnsTimeMSec = null;
            _durationTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDurationTimeMSec);
            if (0 >= _durationTimeMSec)
                _durationTimeMSec = null;
            _connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeFullConnectTimeMSec);
            if (0 >= _connectTimeMSec)
                _connectTimeMSec = null;
            _httpMethod = RandomizeUtility.RandomInt(parameters, RandomizeHttpMethod);
            // IsAsync is drawn only for Ajax requests, which matches the JSON encoding where "ia"
            // exists only for Ajax.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeIsAjax))
            {
                IsAjax = true;
                IsAsync = RandomizeUtility.RandomBoolean(parameters, RandomizeIsAsync);
            }
            IsSsl = RandomizeUtility.RandomBoolean(parameters, RandomizeIsSsl);
            _loadTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeLoadTimeMSec);
            if (0 >= _loadTimeMSec)
                _loadTimeMSec = null;
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasPortNumber))
            {
                // A zero port would be turned into null, although the 1024 lower bound normally
                // prevents it.
                _portNumber = RandomizeUtility.RandomUShort(parameters, RandomizePortNumber);
                if (0 == _portNumber)
                    _portNumber = null;
            }
            RandomizeUtility.RandomizeNumericList(ref _productIds, RandomizeUtility.TryGetValue(parameters, RandomizeProductIds), RandomizeUtility.TryGetValue(parameters, RandomizeCountProductIds));
            RandomizeUtility.RandomizeNumericList(ref _productTypeIds, RandomizeUtility.TryGetValue(parameters, RandomizeProductTypeIds), RandomizeUtility.TryGetValue(parameters, RandomizeCountProductTypeIds));
            RandomizeUtility.RandomizeNumericList(ref _providerIds, RandomizeUtility.TryGetValue(parameters, RandomizeProviderIds), RandomizeUtility.TryGetValue(parameters, RandomizeCountProviderIds));
            _redirectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeRedirectTimeMSec);
            if (0 >= _redirectTimeMSec)
                _redirectTimeMSec = null;
            _responseSize = RandomizeUtility.RandomInt(parameters, RandomizeResponseSize);
            if (0 >= _responseSize)
                _responseSize = null;
            _sslTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSslTimeMSec);
            if (0 >= _sslTimeMSec)
                _sslTimeMSec = null;
            // Unlike the other timings, the start time keeps a drawn 0.
            _startTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeStartTimeMSec);
            _sendSize = RandomizeUtility.RandomInt(parameters, RandomizeSendSize);
            if (0 >= _sendSize)
                _sendSize = null;
            _urlHost = RandomizeUtility.RandomString(parameters, RandomizeUrlHost);
            _urlPath = '/' + RandomizeUtility.RandomString(parameters, RandomizeUrlPath);
            _waitTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeWaitTimeMSec);
            if (0 >= _waitTimeMSec)
                _waitTimeMSec = null;
            RandomizeUtility.RandomizeNumericList(ref _zoneIds, RandomizeUtility.TryGetValue(parameters, RandomizeZoneIds), RandomizeUtility.TryGetValue(parameters, RandomizeCountZoneIds));

            // The same version check as Write and Read, so a version-1 record gets no request type
            // or transfer size.
            int version = Version;
            if (1 < version)
            {
                _availableWaterfallDataRequestType =
                    (AvailableWaterfallDataRequestType?) Enum.ToObject(typeof(AvailableWaterfallDataRequestType), RandomizeUtility.RandomInt(parameters, RandomizeAvailableWaterfallDataRequestType));
                _transferSize = RandomizeUtility.RandomUInt(parameters, RandomizeTransferSize);
            }
        }

        /// <summary>
        /// Resets the flags, the validation state and every field for Randomize. Strings become
        /// empty rather than null, and DetailsRecord and InvalidDataLabel stay untouched.
        /// </summary>
        private void Clear()
        {
            // Leave Version unchanged!
            HasInvalidInput = false;
            _bitFlags = Flags.None;
            _dnsTimeMSec = null;
            _durationTimeMSec = null;
            _connectTimeMSec = null;
            _httpMethod = null;
            _loadTimeMSec = null;
            _portNumber = null;
            _productIds = null;
            _productTypeIds = null;
            _providerIds = null;
            _redirectTimeMSec = null;
            _responseSize = null;
            _sslTimeMSec = 0;
            _startTimeMSec = 0;
            _sendSize = null;
            _transferSize = null;
            _urlHost = string.Empty;
            _urlPath = string.Empty;
            _waitTimeMSec = null;
            _availableWaterfallDataRequestType = null;
            _zoneIds = null;
        }

        public void Read(JsonObject reader)
        {
            // Goes through the public dictionary Read, so the domain comes from the "h" entry.
            Read(reader.DictionaryObject);
        }

        public void Write(out JsonObject writer)
        {
            // Writes into a new dictionary using the full form, which includes the host and the id
            // lists.
            writer = new JsonObject(new Dictionary<string, JsonObject>());
            Write(writer.DictionaryObject);
        }

        /// <summary>
        /// Answers the three URL dimensions itself. DomainUrl and DomainUrlNoQuery both return the
        /// full PageUrl, and every other filter goes to DetailsRecord.WebRecord, giving null when
        /// either is missing.
        /// </summary>
        public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            object result = null;
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.DomainHost:
                    result = _urlHost;
                    break;
                case AvailableLightCustomReportNonDateKey.DomainUrl:
                case AvailableLightCustomReportNonDateKey.DomainUrlNoQuery:
                    result = PageUrl;
                    break;
                default:
                    result = DetailsRecord?.WebRecord?.GetDimensionKey(filter, delGenerateObject);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Maps each registered metric to one field or summed timing, converted from int to double.
        /// Both count metrics return 1 per record, and any unlisted metric or null field gives
        /// null.
        /// </summary>
        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? result = null;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.RealUserWaterfallDownloadSizeAvg
                : case AvailablePartitionTestReportMetricType.RealUserWaterfallDownloadSizeMax
                : case AvailablePartitionTestReportMetricType.RealUserWaterfallDownloadSizeSum
                    : result = _responseSize;
                    break;
                case AvailablePartitionTestReportMetricType.RealUserWaterfallDownloadSizeMin
                    :    result = _responseSize;
                    break;
                case AvailablePartitionTestReportMetricType.RealUserWaterfallTimeConnectAvg
                    : result = _connectTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.RealUserWaterfallTimeDnsAvg
                    : result = _dnsTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.RealUserWaterfallFailCount
                : case AvailablePartitionTestReportMetricType.RealUserWaterfallSuccessCount
                    : result = 1;
                    break;
                case AvailablePartitionTestReportMetricType.RealUserWaterfallTimeLoadAvg
                    : result = _loadTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.RealUserWaterfallTimeRedirectAvg
                    : result = _redirectTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.RealUserWaterfallTimeServerResponseAvg
                    : result = ServerResponseTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.RealUserWaterfallTimeSslAvg
                    : result = _sslTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.RealUserWaterfallTimeTimeToFirstByteAvg
                    : result = FirstByteTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.RealUserWaterfallTimeDurationAvg
                    : result = _durationTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.RealUserWaterfallTimeWaitToReceiveAvg
                    : result = WaitReceiveTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.RealUserWaterfallTimeWaitToSendAvg
                    : result = _waitTimeMSec;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Uses the same metric-to-value mapping as GetMetricValue, but feeds each value to
        /// GlimpseDetailsRecord.AggregateMeasurement. Both count metrics increment a counter, and
        /// an unlisted metric returns false without touching the measurement.
        /// </summary>
        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            bool result = false;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.RealUserWaterfallDownloadSizeAvg
                : case AvailablePartitionTestReportMetricType.RealUserWaterfallDownloadSizeMax
                : case AvailablePartitionTestReportMetricType.RealUserWaterfallDownloadSizeSum
                    : result = GlimpseDetailsRecord.AggregateMeasurement(measurement, _responseSize, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.RealUserWaterfallDownloadSizeMin
                    : result = GlimpseDetailsRecord.AggregateMeasurement(measurement, _responseSize, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.RealUserWaterfallTimeConnectAvg
                    : result = GlimpseDetailsRecord.AggregateMeasurement(measurement, _connectTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.RealUserWaterfallTimeDnsAvg
                    : result = GlimpseDetailsRecord.AggregateMeasurement(measurement, _dnsTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.RealUserWaterfallFailCount
                : case AvailablePartitionTestReportMetricType.RealUserWaterfallSuccessCount
                    : result = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, true, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.RealUserWaterfallTimeLoadAvg
                    : result = GlimpseDetailsRecord.AggregateMeasurement(measurement, _loadTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.RealUserWaterfallTimeRedirectAvg
                    : result = GlimpseDetailsRecord.AggregateMeasurement(measurement, _redirectTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.RealUserWaterfallTimeServerResponseAvg
                    : result = GlimpseDetailsRecord.AggregateMeasurement(measurement, ServerResponseTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.RealUserWaterfallTimeSslAvg
                    : result = GlimpseDetailsRecord.AggregateMeasurement(measurement, _sslTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.RealUserWaterfallTimeTimeToFirstByteAvg
                    : result = GlimpseDetailsRecord.AggregateMeasurement(measurement, FirstByteTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.RealUserWaterfallTimeDurationAvg
                    : result = GlimpseDetailsRecord.AggregateMeasurement(measurement, _durationTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.RealUserWaterfallTimeWaitToReceiveAvg
                    : result = GlimpseDetailsRecord.AggregateMeasurement(measurement, WaitReceiveTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.RealUserWaterfallTimeWaitToSendAvg
                    : result = GlimpseDetailsRecord.AggregateMeasurement(measurement, _waitTimeMSec, helperData);
                    break;
            }
            return result;
        }

        public bool GetFlags(Flags flags)
        {
            // True when any bit of the mask is set: a mask of IsAjax | IsSsl with only IsSsl set
            // gives true.
            bool result = (0 < (_bitFlags & flags));
            return result;
        }

        public void SetFlags(Flags flags, bool add)
        {
            // Sets the mask bits when add is true and clears only those bits otherwise, leaving
            // the other flags unchanged.
            if (add)
                _bitFlags |= flags;
            else
                _bitFlags &= ~flags;
        }
    }
}
