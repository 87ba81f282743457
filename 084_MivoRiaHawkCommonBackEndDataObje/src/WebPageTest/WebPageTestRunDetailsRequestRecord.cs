/*
 * Holds one request from a page test run and moves it between several forms: a compact binary
 * layout, a short-keyed JSON object, an HTML monitor row, and the dimension and metric lookups
 * that report queries, alert filters and aggregation call. A request hangs off a parent run
 * record, and its timestamp, any dimension it does not answer itself and part of its registered
 * dimension list come through that parent. The Version kept by the base class steers both
 * serialized formats: above 1 they carry the per content type metrics dictionary, and the binary
 * layout uses full int width for the four timing values. In the binary layout the host travels
 * either as a hash or as text, and SetHostName, ForceHostNameSerialization and PrepareForCache
 * switch between the two. Randomize fills a record with test data drawn from the static
 * RandomizeParameter set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Common.Core;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.Orchestra;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.WebPageTest
{
    /// <summary>
    /// Equality and ordering are keyed on Id: Equals adds the Id check to the base comparison,
    /// CompareTo compares Id alone, and Key returns Id. So a sorted list of a run's requests
    /// follows Id order.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WebPageTestRunDetailsRequestRecord : BaseVersionedData, ICloneable, IComparable<WebPageTestRunDetailsRequestRecord>, IEquatable<WebPageTestRunDetailsRequestRecord>, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize, IKey, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, IOrchestraQueryable
    {
        /// <summary>
        /// Used as the version for Randomize and GetVersionParameters. The CurrentVersion override
        /// returns its own literal 2, so the two have to be changed together.
        /// </summary>
        public const byte CurrentVersionValue = 2;

        /// <summary>
        /// Backs Parent. The copy constructor does not copy it, so a Clone starts out detached,
        /// with Timestamp at DateTime.MinValue and no fallback dimensions until a parent is
        /// assigned.
        /// </summary>
        public WebPageTestRunDetailsRecord _parent;

        /// <summary>
        /// Written as a single byte in both the binary layout and the JSON "t" key and cast back on
        /// read, so renumbering a member changes how stored records read back.
        /// </summary>
        public enum RequestType : byte
        {
            None = 0,
            Document = 1,
            Fetch = 2,
            Font = 3,
            Image = 4,
            Manifest = 5,
            Other = 6,
            Ping = 7,
            Script = 8,
            Stylesheet = 9,
            XHR = 10,
            Preflight = 11
        }

        /// <summary>
        /// Members 0 to 8 are byte totals per content type and 9 to 17 are counts per content type.
        /// The numeric value is the key in ContentTypeMetrics, the binary dictionary and the JSON
        /// "ctm" object, where it is written as a decimal string (ContentTypesScript, 10, becomes
        /// "10"). The monitor header and rows add one column per member in value order, so
        /// renumbering shifts stored data and columns alike.
        /// </summary>
        public enum AvailableContentTypeMetric : byte
        {
            ContentTypeBytesImage = 0,
            ContentTypeBytesScript = 1,
            ContentTypeBytesHtml = 2,
            ContentTypeBytesCss = 3,
            ContentTypeBytesXml = 4,
            ContentTypeBytesFlash = 5,
            ContentTypeBytesMedia = 6,
            ContentTypeBytesOther = 7,
            ContentTypeBytesFont = 8,
            ContentTypesImage = 9,
            ContentTypesScript = 10,
            ContentTypesHtml = 11,
            ContentTypesCss = 12,
            ContentTypesXml = 13,
            ContentTypesFlash = 14,
            ContentTypesMedia = 15,
            ContentTypesOther = 16,
            ContentTypesFont = 17
        }

        public const string ClassName = "WebPageTestRunDetailsRequestRecord";
        /// <summary>
        /// Each key names a parameter that a caller can override in the dictionary passed to
        /// Randomize; the static RandomizeParameter fields built in the static constructor carry
        /// the same keys.
        /// </summary>
        public const string RandomizeVersionKey = "WebPageTestRunDetailsRequestRecord.Version";
        public const string RandomizeIdKey = "WebPageTestRunDetailsRequestRecord.Id";
        public const string RandomizeTypeKey = "WebPageTestRunDetailsRequestRecord.Type";
        public const string RandomizeHostKey = "WebPageTestRunDetailsRequestRecord.Host";
        public const string RandomizeUrlPathKey = "WebPageTestRunDetailsRequestRecord.UrlPath";
        public const string RandomizeContentTypeKey = "WebPageTestRunDetailsRequestRecord.ContentType";
        public const string RandomizeMainThreadExecutionKey = "WebPageTestRunDetailsRequestRecord.MainThreadExecution";
        public const string RandomizeTransferSizeKey = "WebPageTestRunDetailsRequestRecord.TransferSize";
        public const string RandomizeTransferTimeKey = "WebPageTestRunDetailsRequestRecord.TransferTime";
        public const string RandomizeLongJsTasksKey = "WebPageTestRunDetailsRequestRecord.LongJsTasks";
        public const string RandomizeProviderIdKey = "WebPageTestRunDetailsRequestRecord.ProviderId";
        public const string RandomizeProviderTypeIdKey = "WebPageTestRunDetailsRequestRecord.ProviderTypeId";
        public const string RandomizeProductIdKey = "WebPageTestRunDetailsRequestRecord.ProductId";
        public const string RandomizeZoneIdKey = "WebPageTestRunDetailsRequestRecord.ZoneId";
        public const string RandomizeIsSecureKey = "WebPageTestRunDetailsRequestRecord.IsSecure";
        public const string RandomizePerContentCountMetricKey = "WebPageTestRunDetailsRequestRecord.PerContentCount";
        public const string RandomizePerContentBytesMetricKey = "WebPageTestRunDetailsRequestRecord.PerContentBytes";

        /// <summary>
        /// These short keys are what Write(out JsonObject) emits and Read(JsonObject) looks up;
        /// renaming one makes existing JSON read back without that field. Note that "err" carries
        /// ResponseCode.
        /// </summary>
        public const string JsonKeyId = "i";
        public const string JsonKeyType = "t";
        public const string JsonKeyContentType = "ct";
        public const string JsonKeyHost = "h";
        public const string JsonKeyMainThreadExecution = "mte";
        public const string JsonKeyProviderId = "p";
        public const string JsonKeyProviderTypeId = "pt";
        public const string JsonKeyProductId = "pi";
        public const string JsonKeyUrlPath = "u";
        public const string JsonKeyTransferSize = "ts";
        public const string JsonKeyLongJsTasks = "ljt";
        public const string JsonKeyTransferTime = "tt";
        public const string JsonKeyZoneId = "z";
        public const string JsonKeyIsSecure = "s";
        public const string JsonKeyErrorCode = "err";
        public const string JsonKeyHostNameHashDJB2 = "hh";
        public const string JsonKeyContentTypeMetrics = "ctm";
        public const int SelfProviderId = -2;
        /// <summary>
        /// Starting capacity of ContentTypeMetrics, matching the two entries that Randomize adds
        /// for a single content type.
        /// </summary>
        public const int ContentTypeMetricsDefaultSize = 2;

        /// <summary>
        /// Sole identity of the record within its run: it is the Key, the only field Equals adds to
        /// the base check and the only sort key of CompareTo. Binary stores it as Int16 and JSON
        /// reads cast it to short.
        /// </summary>
        public short Id { get; internal set; }

        public RequestType Type { get; internal set; }

        /// <summary>
        /// Url path with querystring including the beginning '/'.
        /// eg. '/a.html?test=test'
        /// </summary>
        public string UrlPath { get; set; }

        /// <summary>
        /// Don't use this setter. Use <see cref="SetHostName"/> instead, to ensure that <see cref="HostHashDJB2"/> is not also set.
        /// </summary>
        public string Host { get; internal set; }

        /// <summary>
        /// Binary write and read keep only one byte of this value, while the JSON path goes through
        /// int, so enum values above 255 would only survive the JSON path.
        /// </summary>
        public MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableTagType ContentType { get; internal set; }

        public bool IsSecure { get; internal set; }

        /// <summary>
        /// The four nullable timing values share one rule: null means not measured. Write(out
        /// JsonObject) leaves the key out, GetMetricValue returns null, and Aggregate then passes
        /// nothing to the aggregator, so a missing value is kept apart from a measured 0.
        /// </summary>
        public int? MainThreadExecution { get; internal set; }

        public int? TransferSize { get; internal set; }

        public int? TransferTime { get; internal set; }

        public int? LongJsTasks { get; internal set; }

        /// <summary>
        /// Not nullable, so the JSON "z" key and the binary Int32 are always written for it.
        /// </summary>
        public int ZoneId { get; set; }

        /// <summary>
        /// Null is left out of JSON, but GetDimension and GetDimensionKey report it as 0 through
        /// GetValueOrDefault, so in reports a missing provider and provider 0 fall into the same
        /// group.
        /// </summary>
        public int? ProviderId { get; set; }

        public int? ProductId { get; set; }

        public int? ProviderTypeId { get; set; }

        /// <summary>
        /// Each default parameter is built once in the static constructor and passed to
        /// RandomizeUtility together with the caller's dictionary in Randomize.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion;
        private static readonly RandomizeParameter RandomizeProviderId;
        private static readonly RandomizeParameter RandomizeProductId;
        private static readonly RandomizeParameter RandomizeProviderTypeId;
        private static readonly RandomizeParameter RandomizeId;
        private static readonly RandomizeParameter RandomizeType;
        private static readonly RandomizeParameter RandomizeContentType;
        /// <summary>
        /// Public, unlike its siblings, so other code can reuse the same host name generator.
        /// </summary>
        public static readonly RandomizeParameter RandomizeHost;
        private static readonly RandomizeParameter RandomizeUrlPath;
        private static readonly RandomizeParameter RandomizeMainThreadExecution;
        private static readonly RandomizeParameter RandomizeTransferSize;
        private static readonly RandomizeParameter RandomizeTransferTime;
        private static readonly RandomizeParameter RandomizePerContentCountMetric;
        private static readonly RandomizeParameter RandomizePerContentBytesMetric;
        private static readonly RandomizeParameter RandomizeLongJsTasks;
        private static readonly RandomizeParameter RandomizeZoneId;
        private static readonly RandomizeParameter RandomizeIsSecure;

        /// <summary>
        /// When set, the binary layout writes this hash in place of Host and reading leaves Host
        /// untouched. SetHostName and ForceHostNameSerialization clear it; PrepareForCache keeps it
        /// and drops Host.
        /// </summary>
        public ulong? HostHashDJB2 { get; set; }

        /// <summary>
        /// Only sent and written when &gt; V1.
        /// </summary>
        public IDictionary<byte, int> ContentTypeMetrics { get; set; }

        /// <summary>
        /// <remarks>!Please update CurrentVersion if this is changed!</remarks>
        /// </summary>
        public override byte CurrentVersion
        {
            // Literal value; kept equal to CurrentVersionValue by hand.
            get { return 2; }
        }

        /// <summary>
        /// Dimensions that this record answers directly in GetDimension. They are exposed as lookup
        /// ids through GetRegisteredDimensions, and ListRegisteredDimensions extends them with the
        /// parent's lists.
        /// </summary>
        internal static readonly List<IOrchestraDimensionRegistry> ListRegisteredDimensionsStatic;

        /// <summary>
        /// Matches each ASCII capital letter so DashFormatCamelCaseName can place a dash before it.
        /// </summary>
        private static readonly Regex DashFormatCamelCaseRegex;

        /// <summary>
        /// The 22 metrics that GetMetricValue can resolve, all registered for averaging.
        /// </summary>
        internal static readonly IList<IOrchestraMetricRegistry> ListRegisteredMetricsStatic;

        public IList<IOrchestraDimensionRegistry> ListRegisteredDimensions
        {
            get
            {
                // A fresh list is built on each call so callers can change it without touching the
                // static registry. Entries are appended in order (own, parent raw data, run
                // record, synthetic node base) and duplicates are not removed.
                List<IOrchestraDimensionRegistry> l = new List<IOrchestraDimensionRegistry>(ListRegisteredDimensionsStatic);
                // The parent raw data list is added only when a parent with raw data is attached;
                // the two static lists after it are added either way.
                if (Parent?.RawData != null)
                    l.AddRange(Parent.RawData.ListRegisteredDimensions);
                l.AddRange(WebPageTestRunDetailsRecord.ListRegisteredDimensionsStatic);
                l.AddRange(BaseSyntheticNodeRawData.ListRegisteredDimensionsStatic);
                return l;
            }
        }

        public IList<IOrchestraMetricRegistry> ListRegisteredMetrics
        {
            // Returns a copy so the static registry cannot be changed through the instance.
            get { return new List<IOrchestraMetricRegistry>(ListRegisteredMetricsStatic); }
        }

        public DateTime Timestamp
        {
            // A request has no clock of its own; it takes its run's timestamp and falls back to
            // DateTime.MinValue when it is not attached to a parent with raw data.
            get { return Parent?.RawData?.Timestamp ?? DateTime.MinValue; }
        }

        public WebPageTestRunDetailsRecord Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public object Key
        {
            // Boxes the short Id, so callers comparing keys get a short and not an int.
            get { return Id; }
        }

        public static List<AvailableLightCustomReportNonDateKey> GetRegisteredDimensions()
        {
            // Converts each registry entry's LookupId into the report key enum; the list follows
            // registration order from the static constructor.
            return ListRegisteredDimensionsStatic.Select(d => (AvailableLightCustomReportNonDateKey) d.LookupId).ToList();
        }

        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions => GetRegisteredDimensions();

        public static List<AvailablePartitionTestReportMetricType> GetRegisteredMetrics()
        {
            return ListRegisteredMetricsStatic.Select(m => (AvailablePartitionTestReportMetricType) m.LookupId).ToList();
        }

        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics => GetRegisteredMetrics();

        /// <summary>
        /// Builds the default randomization parameters, the camel case regex, and the dimension and
        /// metric registries once per process, before any instance or static member is used.
        /// </summary>
        static WebPageTestRunDetailsRequestRecord()
        {
            RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
            RandomizeProviderId = new RandomizeParameter(RandomizeProviderIdKey, 1, 200);
            RandomizeProductId = new RandomizeParameter(RandomizeProductIdKey, 1, 200);
            RandomizeProviderTypeId = new RandomizeParameter(RandomizeProviderTypeIdKey, 1, 6);
            RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 300);
            // The request type is drawn only from Document, Script and Stylesheet, passed as byte
            // values.
            RandomizeType = new RandomizeParameter(RandomizeTypeKey, (byte) RequestType.Document, (byte) RequestType.Script, (byte) RequestType.Stylesheet);
            RandomizeContentType = new RandomizeParameter(RandomizeContentTypeKey, (int) AvailableTagType.Javascript, (int) AvailableTagType.Image, (int) AvailableTagType.Css);
            RandomizeHost = new EnglishStringRandomizeParameter(RandomizeHostKey, RandomizeStringCase.Lower, 5, 10);
            RandomizeUrlPath = new AlphaNumericStringRandomizeParameter(RandomizeUrlPathKey, RandomizeStringCase.Lower, 8, 16);
            RandomizeMainThreadExecution = new RandomizeParameter(RandomizeMainThreadExecutionKey, 0, 1000);
            RandomizeTransferSize = new RandomizeParameter(RandomizeTransferSizeKey, 0, 15000);
            RandomizeTransferTime = new RandomizeParameter(RandomizeTransferTimeKey, 0, 1000);
            RandomizePerContentCountMetric = new RandomizeParameter(RandomizePerContentCountMetricKey, 0, 100);
            RandomizePerContentBytesMetric = new RandomizeParameter(RandomizePerContentBytesMetricKey, 0, 100000);
            RandomizeLongJsTasks = new RandomizeParameter(RandomizeLongJsTasksKey, 1, 15000); // won't randomize 0 as that would be false data.
            RandomizeZoneId = new RandomizeParameter(RandomizeZoneIdKey, new long[] { -3, -2 });
            RandomizeIsSecure = new RandomizeParameter(RandomizeIsSecureKey, 1, 1, 1, 1, 0);

            // Compiled once because GetMonitorHeader calls the regex on every enum member each
            // time it runs.
            DashFormatCamelCaseRegex = new Regex("([A-Z])", RegexOptions.Compiled);

            List<IOrchestraDimensionRegistry> l = new List<IOrchestraDimensionRegistry>();
            // ZoneId is the only dimension registered for Equal filtering; the other seven take In
            // filters. GetDimension and GetDimensionKey both have a case for each of these eight.
            l.Add(new OrchestraDimensionRegistry(AvailableLightCustomReportNonDateKey.ContentType, OrchestraDimensionFilterType.In));
            l.Add(new OrchestraDimensionRegistry(AvailableLightCustomReportNonDateKey.ZoneId, OrchestraDimensionFilterType.Equal));
            l.Add(new OrchestraDimensionRegistry(AvailableLightCustomReportNonDateKey.ProviderId, OrchestraDimensionFilterType.In));
            l.Add(new OrchestraDimensionRegistry(AvailableLightCustomReportNonDateKey.ProductId, OrchestraDimensionFilterType.In));
            l.Add(new OrchestraDimensionRegistry(AvailableLightCustomReportNonDateKey.ProviderTypeId, OrchestraDimensionFilterType.In));
            l.Add(new OrchestraDimensionRegistry(AvailableLightCustomReportNonDateKey.RequestType, OrchestraDimensionFilterType.In));
            l.Add(new OrchestraDimensionRegistry(AvailableLightCustomReportNonDateKey.Host, OrchestraDimensionFilterType.In));
            l.Add(new OrchestraDimensionRegistry(AvailableLightCustomReportNonDateKey.Url, OrchestraDimensionFilterType.In));
            ListRegisteredDimensionsStatic = l;
            List<IOrchestraMetricRegistry> l2 = new List<IOrchestraMetricRegistry>();
            // Count and size metrics map to the ContentTypes and ContentTypeBytes keys in
            // GetMetricValue; the last four map to the nullable timing properties.
            l2.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ResponseContentCountImage, OrchestraMetricComputationType.Average));
            l2.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ResponseContentCountScript, OrchestraMetricComputationType.Average));
            l2.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ResponseContentCountHtml, OrchestraMetricComputationType.Average));
            l2.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ResponseContentCountCss, OrchestraMetricComputationType.Average));
            l2.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ResponseContentCountXml, OrchestraMetricComputationType.Average));
            l2.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ResponseContentCountFlash, OrchestraMetricComputationType.Average));
            l2.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ResponseContentCountMedia, OrchestraMetricComputationType.Average));
            l2.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ResponseContentCountOther, OrchestraMetricComputationType.Average));
            l2.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ResponseContentCountFont, OrchestraMetricComputationType.Average));
            l2.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ResponseContentSizeImage, OrchestraMetricComputationType.Average));
            l2.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ResponseContentSizeScript, OrchestraMetricComputationType.Average));
            l2.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ResponseContentSizeHtml, OrchestraMetricComputationType.Average));
            l2.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ResponseContentSizeCss, OrchestraMetricComputationType.Average));
            l2.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ResponseContentSizeXml, OrchestraMetricComputationType.Average));
            l2.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ResponseContentSizeFlash, OrchestraMetricComputationType.Average));
            l2.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ResponseContentSizeMedia, OrchestraMetricComputationType.Average));
            l2.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ResponseContentSizeOther, OrchestraMetricComputationType.Average));
            l2.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ResponseContentSizeFont, OrchestraMetricComputationType.Average));
            l2.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.MainThreadExecution, OrchestraMetricComputationType.Average));
            l2.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.TransferTime, OrchestraMetricComputationType.Average));
            l2.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.TransferSize, OrchestraMetricComputationType.Average));
            l2.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.LongJSTasks, OrchestraMetricComputationType.Average));
            ListRegisteredMetricsStatic = l2;
        }

        /// <summary>
        /// True for any code outside 200 to 299: 404 or 304 counts as an error, 204 does not. With
        /// the default of 200 a record that never read a code is not in error.
        /// </summary>
        public bool HasError => ResponseCode < 200 || ResponseCode > 299;

        /// <summary>
        /// Defaults to 200 here and again in Clear. Written under the JSON key "err" and as Int16
        /// in binary.
        /// </summary>
        public short ResponseCode { get; internal set; } = 200;

        public WebPageTestRunDetailsRequestRecord()
        {
            // The metrics dictionary is created up front because GetContentTypeMetricValue,
            // ReadDictionary1 and the JSON reader all use it without a null check.
            ContentTypeMetrics = new Dictionary<byte, int>(ContentTypeMetricsDefaultSize);
        }

        /// <summary>
        /// Copies every field except the parent link, and the base constructor handles the base
        /// state such as Version. The one reference field with its own copy is ContentTypeMetrics;
        /// the strings are immutable.
        /// </summary>
        public WebPageTestRunDetailsRequestRecord(WebPageTestRunDetailsRequestRecord copyFrom)
            : base(copyFrom)
        {
            Id = copyFrom.Id;
            ZoneId = copyFrom.ZoneId;
            ProviderId = copyFrom.ProviderId;
            ProductId = copyFrom.ProductId;
            ProviderTypeId = copyFrom.ProviderTypeId;
            Type = copyFrom.Type;
            UrlPath = copyFrom.UrlPath;
            Host = copyFrom.Host;
            IsSecure = copyFrom.IsSecure;
            ContentType = copyFrom.ContentType;
            MainThreadExecution = copyFrom.MainThreadExecution;
            TransferSize = copyFrom.TransferSize;
            TransferTime = copyFrom.TransferTime;
            LongJsTasks = copyFrom.LongJsTasks;
            ResponseCode = copyFrom.ResponseCode;
            HostHashDJB2 = copyFrom.HostHashDJB2;
            // The dictionary is copied, so changing the metrics on a clone leaves the original
            // untouched.
            ContentTypeMetrics = copyFrom.ContentTypeMetrics != null ? new Dictionary<byte, int>(copyFrom.ContentTypeMetrics) : null;
        }

        /// <summary>
        /// Hands the parameter dictionary to RandomizeUtility along with this class's version value
        /// and version key, so version-specific parameters can be chosen for a requested version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Turns an enum name into a column title, e.g. "ContentTypeBytesImage" becomes
        /// "-Content-Type-Bytes-Image" and then "Content-Type-Bytes-Image". The first character is
        /// always removed, so the name has to start with a capital letter.
        /// </summary>
        private static string DashFormatCamelCaseName(string camelCaseName)
        {
            //AB -> -A-B
            string s = DashFormatCamelCaseRegex.Replace(camelCaseName, "-$1");

            //-A-B -> A-B
            return s.Substring(1, s.Length - 1);
        }

        /// <summary>
        /// Answers the eight dimensions registered in the static constructor from this record, and
        /// passes any other lookup id to the parent run's raw data. The result is null when the
        /// dimension is unknown and no parent raw data is attached.
        /// </summary>
        public object GetDimension(IOrchestraDimension dimension)
        {
            object o = null;
            switch ((AvailableLightCustomReportNonDateKey) dimension.LookupId)
            {
                case AvailableLightCustomReportNonDateKey.ContentType:
                    // Enum dimensions are returned as byte values, so grouping and In filters
                    // compare raw numbers, not names.
                    o = (byte) ContentType;
                    break;
                case AvailableLightCustomReportNonDateKey.ZoneId:
                    o = ZoneId;
                    break;
                case AvailableLightCustomReportNonDateKey.ProviderId:
                    // A null id becomes 0 here, so a missing id and 0 fall into one group.
                    o = ProviderId.GetValueOrDefault();
                    break;
                case AvailableLightCustomReportNonDateKey.ProviderTypeId:
                    o = ProviderTypeId.GetValueOrDefault();
                    break;
                case AvailableLightCustomReportNonDateKey.ProductId:
                    o = ProductId.GetValueOrDefault();
                    break;
                case AvailableLightCustomReportNonDateKey.RequestType:
                    o = (byte) Type;
                    break;
                case AvailableLightCustomReportNonDateKey.Url:
                    // Host plus UrlPath, with Host null giving just the path; see GetUrl.
                    o = GetUrl();
                    break;
                case AvailableLightCustomReportNonDateKey.Host:
                    // May be null when only HostHashDJB2 is held, for example after
                    // PrepareForCache.
                    o = Host;
                    break;
                default:
                    if (Parent?.RawData != null)
                        o = Parent.RawData.GetDimension(dimension);
                    break;
            }

            return o;
        }

        /// <summary>
        /// Delegates to GetMetricValue with no helper data, so the result is null for unregistered
        /// metrics and for values that are absent.
        /// </summary>
        public double? GetMetric(IOrchestraMetric metric)
        {
            return GetMetricValue((AvailablePartitionTestReportMetricType) metric.LookupId, null);
        }

        /// <summary>
        /// A request is a leaf in the query tree, so the subquery gets the record itself back.
        /// </summary>
        public object GetRecords(IOrchestraSubQuery subQuery)
        {
            return this;
        }

        /// <summary>
        /// A null value, meaning no metric or no measurement, is skipped and not passed to the
        /// aggregator, so it does not pull an average toward zero.
        /// </summary>
        public void Aggregate(IOrchestraMetric metric, IOrchestraAggregator aggregator)
        {
            double? result = GetMetricValue((AvailablePartitionTestReportMetricType) metric.LookupId, null);
            if (result != null)
                aggregator.Aggregate(result.Value);
        }

        /// <summary>
        /// Builds one flat JSON object keyed by the short JsonKey constants. Id, zone, type,
        /// content type, IsSecure and ResponseCode are always written; each nullable value and
        /// string is written only when set. Read(JsonObject) is the inverse.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            var jsonObjects = new Dictionary<string, JsonObject>();

            jsonObjects[JsonKeyId] = new JsonObject(Id);
            jsonObjects[JsonKeyZoneId] = new JsonObject(ZoneId);

            if (ProviderId != null)
                jsonObjects[JsonKeyProviderId] = new JsonObject(ProviderId.GetValueOrDefault());

            if (ProviderTypeId != null)
                jsonObjects[JsonKeyProviderTypeId] = new JsonObject(ProviderTypeId.GetValueOrDefault());

            if (ProductId != null)
                jsonObjects[JsonKeyProductId] = new JsonObject(ProductId.GetValueOrDefault());

            jsonObjects[JsonKeyType] = new JsonObject((byte) Type);
            jsonObjects[JsonKeyContentType] = new JsonObject((byte) ContentType);

            if (UrlPath != null)
                jsonObjects[JsonKeyUrlPath] = new JsonObject(UrlPath);

            // Unlike the binary layout, JSON may carry both the hash and the host text when both
            // are set.
            if (HostHashDJB2 != null)
                jsonObjects[JsonKeyHostNameHashDJB2] = new JsonObject(HostHashDJB2);

            if (Host != null)
                jsonObjects[JsonKeyHost] = new JsonObject(Host);

            jsonObjects[JsonKeyIsSecure] = new JsonObject(IsSecure);

            if (MainThreadExecution != null)
                jsonObjects[JsonKeyMainThreadExecution] = new JsonObject(MainThreadExecution.GetValueOrDefault());

            if (TransferTime != null)
                jsonObjects[JsonKeyTransferTime] = new JsonObject(TransferTime.GetValueOrDefault());

            if (TransferSize != null)
                jsonObjects[JsonKeyTransferSize] = new JsonObject(TransferSize.GetValueOrDefault());

            if (LongJsTasks != null)
                jsonObjects[JsonKeyLongJsTasks] = new JsonObject(LongJsTasks.GetValueOrDefault());

            jsonObjects[JsonKeyErrorCode] = new JsonObject(ResponseCode);


            // The content type metrics go into a nested "ctm" object only when Version is above 1,
            // which keeps version 1 output free of that key.
            if (Version > 1)
            {
                var dictionary = JsonObject.GetJsonDictionaryForWriting(jsonObjects, JsonKeyContentTypeMetrics);
                // Walks all 18 metric kinds in enum order and writes only those present in
                // ContentTypeMetrics, each under its numeric value as a string; with only
                // ContentTypesScript set to 7 the nested object holds "10": 7.
                foreach (AvailableContentTypeMetric contentTypeMetric in Enum.GetValues(typeof(AvailableContentTypeMetric)))
                {
                    var value = GetContentTypeMetricValue(contentTypeMetric);
                    if (value != null)
                        dictionary.Add(((byte) contentTypeMetric).ToString(), new JsonObject(value.GetValueOrDefault()));
                }
            }

            writer = new JsonObject(jsonObjects);
        }

        /// <summary>
        /// Reads the fields written by Write(out JsonObject). A missing key leaves the current
        /// value as it is, so reading into a reused record can keep old values for absent keys.
        /// Version is not read here, so it must already be set for the "ctm" block to be picked up.
        /// </summary>
        public void Read(JsonObject reader)
        {
            var dictionary = reader.DictionaryObject;

            if (dictionary.TryGetValue(JsonKeyId, out var jsonObject))
                Id = (short) jsonObject.IntegerObject;

            if (dictionary.TryGetValue(JsonKeyZoneId, out jsonObject))
                ZoneId = (int) jsonObject.IntegerObject;

            if (dictionary.TryGetValue(JsonKeyProviderId, out jsonObject))
                ProviderId = (int) jsonObject.IntegerObject;

            if (dictionary.TryGetValue(JsonKeyProviderTypeId, out jsonObject))
                ProviderTypeId = (int) jsonObject.IntegerObject;

            if (dictionary.TryGetValue(JsonKeyProductId, out jsonObject))
                ProductId = (int) jsonObject.IntegerObject;

            if (dictionary.TryGetValue(JsonKeyType, out jsonObject))
                Type = (RequestType) (byte) jsonObject.IntegerObject;

            // Casts through int, unlike the binary read, which takes a single byte.
            if (dictionary.TryGetValue(JsonKeyContentType, out jsonObject))
                ContentType = (AvailableTagType) (int) jsonObject.IntegerObject;

            if (dictionary.TryGetValue(JsonKeyUrlPath, out jsonObject))
                UrlPath = jsonObject.StringObject;

            // The hash is read as a signed integer and cast to ulong.
            if (dictionary.TryGetValue(JsonKeyHostNameHashDJB2, out jsonObject))
                HostHashDJB2 = (ulong) jsonObject.IntegerObject;

            if (dictionary.TryGetValue(JsonKeyHost, out jsonObject))
                Host = jsonObject.StringObject;

            if (dictionary.TryGetValue(JsonKeyIsSecure, out jsonObject))
                IsSecure = jsonObject.BooleanObject;

            if (dictionary.TryGetValue(JsonKeyMainThreadExecution, out jsonObject))
                MainThreadExecution = (int) jsonObject.IntegerObject;

            if (dictionary.TryGetValue(JsonKeyTransferTime, out jsonObject))
                TransferTime = (int) jsonObject.IntegerObject;

            if (dictionary.TryGetValue(JsonKeyTransferSize, out jsonObject))
                TransferSize = (int) jsonObject.IntegerObject;

            if (dictionary.TryGetValue(JsonKeyLongJsTasks, out jsonObject))
                LongJsTasks = (int) jsonObject.IntegerObject;

            if (dictionary.TryGetValue(JsonKeyErrorCode, out jsonObject))
                ResponseCode = (short) jsonObject.IntegerObject;

            // Version comes from the base state set before this call; at 1 or below any "ctm"
            // object in the input is ignored.
            if (Version > 1)
            {
                var contentTypeCount = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyContentTypeMetrics);
                if (contentTypeCount != null)
                {
                    foreach (var keyValuePair in contentTypeCount)
                    {
                        // Entries whose key does not parse as a byte or whose value is not an
                        // integer are skipped. Matching keys overwrite existing entries, and the
                        // dictionary is not cleared first, so entries already present and absent
                        // from the JSON remain.
                        if (byte.TryParse(keyValuePair.Key, out var key) && keyValuePair.Value != null && keyValuePair.Value.IsInteger)
                            ContentTypeMetrics[key] = (int) keyValuePair.Value.IntegerObject;
                    }
                }
            }
        }

        /// <summary>
        /// Binary layout after the base state: Id, ZoneId, three nullable ids, type byte, UrlPath,
        /// nullable hash, host text only when the hash is null, IsSecure, content type byte,
        /// ResponseCode, then a version-dependent tail and an end-of-record marker.
        /// Read(BinaryReader) must follow the same order field by field, or every later field is
        /// misread.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            var version = Version;
            writer.Write(Id);
            writer.Write(ZoneId);
            writer.WriteNullable(ProviderId);
            writer.WriteNullable(ProviderTypeId);
            writer.WriteNullable(ProductId);
            writer.Write((byte) Type);
            writer.WriteVarString2(UrlPath);
            // The null check decides whether host text follows, and the reader makes the same test
            // on the value it reads.
            writer.WriteNullable(HostHashDJB2);
            if (HostHashDJB2 == null)
                writer.WriteVarString2(Host);
            writer.Write(IsSecure);
            writer.Write((byte) ContentType);
            writer.Write(ResponseCode);

            // Above version 1 the four timing values are nullable Int32s followed by the metrics
            // dictionary; at version 1 they are nullable Int16s with no dictionary.
            if (version > 1)
            {
                writer.WriteNullable(MainThreadExecution);
                writer.WriteNullable(TransferSize);
                writer.WriteNullable(TransferTime);
                writer.WriteNullable(LongJsTasks);
                WriteDictionary1(writer, ContentTypeMetrics);
            }
            else
            {
                // The version 1 layout narrows each value to short before writing.
                writer.WriteNullable((short?) MainThreadExecution);
                writer.WriteNullable((short?) TransferSize);
                writer.WriteNullable((short?) TransferTime);
                writer.WriteNullable((short?) LongJsTasks);
            }

            // The marker closes the record, and ReadEndOfRecord checks for it at the end of the
            // read.
            writer.WriteEndOfRecord();
        }

        /// <summary>
        /// Reads the layout produced by Write(BinaryWriter). base.Read runs first because it sets
        /// the Version that decides the tail format.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Version is taken only after base.Read has filled it in.
            byte version = Version;
            Id = reader.ReadInt16();
            ZoneId = reader.ReadInt32();
            reader.ReadNullable(out int? nullableInt);
            ProviderId = nullableInt;
            reader.ReadNullable(out nullableInt);
            ProviderTypeId = nullableInt;
            reader.ReadNullable(out nullableInt);
            ProductId = nullableInt;
            Type = (RequestType) reader.ReadByte();
            string dummy = null;
            reader.ReadVarString2(ref dummy);
            UrlPath = dummy;
            reader.ReadNullable(out ulong? hostHashDJB2);
            HostHashDJB2 = hostHashDJB2;
            // When a hash was read there is no host text in the stream, and Host keeps whatever
            // value it had; on a new instance that is null.
            if (HostHashDJB2 == null)
            {
                reader.ReadVarString2(ref dummy);
                Host = dummy;
            }

            IsSecure = reader.ReadBoolean();
            ContentType = (AvailableTagType) reader.ReadByte();
            ResponseCode = reader.ReadInt16();

            if (version > 1)
            {
                reader.ReadNullable(out nullableInt);
                MainThreadExecution = nullableInt;
                reader.ReadNullable(out nullableInt);
                TransferSize = nullableInt;
                reader.ReadNullable(out nullableInt);
                TransferTime = nullableInt;
                reader.ReadNullable(out nullableInt);
                LongJsTasks = nullableInt;
                // ReadDictionary1 clears ContentTypeMetrics before filling it, so old entries do
                // not remain, unlike the JSON read.
                ReadDictionary1(reader, ContentTypeMetrics);
            }
            else
            {
                // Version 1 tails hold nullable shorts, widened to int here.
                reader.ReadNullable(out short? s);
                MainThreadExecution = s.HasValue ? (int) s.Value : (int?) null;
                reader.ReadNullable(out s);
                TransferSize = s.HasValue ? (int) s.Value : (int?) null;
                reader.ReadNullable(out s);
                TransferTime = s.HasValue ? (int) s.Value : (int?) null;
                reader.ReadNullable(out s);
                LongJsTasks = s.HasValue ? (int) s.Value : (int?) null;
            }

            // Checks the end marker that Write(BinaryWriter) placed after the last field.
            reader.ReadEndOfRecord();
        }

        /// <summary>
        /// Resets the record and fills it with generated values, with each parameter taken from the
        /// caller's dictionary when present and from the static default otherwise. The version is
        /// chosen first because it decides whether content type metrics are generated at the end.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear also replaces ContentTypeMetrics, so metrics from an earlier run do not
            // remain.
            Clear();

            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            IsSecure = RandomizeUtility.RandomBoolean(parameters, RandomizeIsSecure);
            Id = RandomizeUtility.RandomShort(parameters, RandomizeId);
            ZoneId = RandomizeUtility.RandomInt(parameters, RandomizeZoneId);
            // Going through SetHostName clears HostHashDJB2, so the generated host is what the
            // binary layout writes.
            SetHostName(RandomizeUtility.RandomString(parameters, RandomizeHost));
            // Prefixed with '/' so the path matches the UrlPath form and GetUrl joins host and
            // path correctly.
            UrlPath = '/' + RandomizeUtility.RandomString(parameters, RandomizeUrlPath);
            Type = (RequestType) RandomizeUtility.RandomByte(parameters, RandomizeType);
            ContentType = (AvailableTagType) RandomizeUtility.RandomByte(parameters, RandomizeContentType);
            ProviderId = RandomizeUtility.RandomShort(parameters, RandomizeProviderId);
            ProductId = RandomizeUtility.RandomInt(parameters, RandomizeProductId);
            ProviderTypeId = RandomizeUtility.RandomInt(parameters, RandomizeProviderTypeId);
            MainThreadExecution = RandomizeUtility.RandomShort(parameters, RandomizeMainThreadExecution);
            // A generated value of 0 becomes null, following the rule that null means not
            // measured.
            if (MainThreadExecution <= 0)
                MainThreadExecution = null;
            TransferSize = RandomizeUtility.RandomShort(parameters, RandomizeTransferSize);
            if (TransferSize <= 0)
                TransferSize = null;
            TransferTime = RandomizeUtility.RandomShort(parameters, RandomizeTransferTime);
            if (TransferTime <= 0)
                TransferTime = null;
            LongJsTasks = RandomizeUtility.RandomShort(parameters, RandomizeLongJsTasks);
            if (LongJsTasks <= 0)
                LongJsTasks = null;

            // A version 1 record never carries content type metrics, matching what both
            // serializers write for that version.
            if (Version <= 1)
                return;

            // content type metrics
            switch (ContentType)
            {
                case AvailableTagType.Javascript:
                    ContentTypeMetrics[(byte) AvailableContentTypeMetric.ContentTypeBytesScript] = RandomizeUtility.RandomShort(parameters, RandomizePerContentBytesMetric);
                    ContentTypeMetrics[(byte) AvailableContentTypeMetric.ContentTypesScript] = RandomizeUtility.RandomShort(parameters, RandomizePerContentCountMetric);
                    break;
                case AvailableTagType.Image:
                    ContentTypeMetrics[(byte) AvailableContentTypeMetric.ContentTypeBytesImage] = RandomizeUtility.RandomShort(parameters, RandomizePerContentBytesMetric);
                    ContentTypeMetrics[(byte) AvailableContentTypeMetric.ContentTypesImage] = RandomizeUtility.RandomShort(parameters, RandomizePerContentCountMetric);
                    break;
                case AvailableTagType.Css:
                    ContentTypeMetrics[(byte) AvailableContentTypeMetric.ContentTypeBytesHtml] = RandomizeUtility.RandomShort(parameters, RandomizePerContentBytesMetric);
                    ContentTypeMetrics[(byte) AvailableContentTypeMetric.ContentTypesHtml] = RandomizeUtility.RandomShort(parameters, RandomizePerContentCountMetric);
                    break;
            }
        }

        /// <summary>
        /// Resets the fields that Randomize sets next. ResponseCode goes back to its default of 200
        /// and the metrics dictionary is replaced with a new empty one.
        /// </summary>
        private void Clear()
        {
            ZoneId = 0;
            Id = 0;
            ResponseCode = 200;
            MainThreadExecution = null;
            TransferSize = null;
            TransferTime = null;
            LongJsTasks = null;
            ProviderId = 0;
            IsSecure = false;
            HostHashDJB2 = null;
            Host = null;
            UrlPath = null;
            ContentTypeMetrics = new Dictionary<byte, int>(ContentTypeMetricsDefaultSize);
        }

        /// <summary>
        /// Adds the Id comparison to the base class equality.
        /// </summary>
        public bool Equals(WebPageTestRunDetailsRequestRecord other)
        {
            return base.Equals(other) && Id.Equals(other.Id);
        }

        /// <summary>
        /// Builds the header row for GetMonitorContent: 16 fixed columns, then one per
        /// AvailableContentTypeMetric member. The two methods must list columns in the same order,
        /// or values land under the wrong titles.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var h = new HtmlWriter();
            h.Table()
                .Tr()
                .Th("Id")
                .Th("Type")
                .Th("Content-Type")
                .Th("Zone-Id")
                .Th("Provider-Id")
                .Th("Provider-Type-Id")
                .Th("Product-Id")
                .Th("Host")
                .Th("Host-Hash-DJB2")
                .Th("Url-Path")
                .Th("Is-Secured")
                .Th("Main-Thread-Execution")
                .Th("Transfer-Size")
                .Th("Transfer-Time")
                .Th("Long-Js-Tasks")
                .Th("Return-Code");
            // Column titles come from the enum names through DashFormatCamelCaseName, e.g.
            // "Content-Types-Font".
            foreach (AvailableContentTypeMetric contentTypeMetric in Enum.GetValues(typeof(AvailableContentTypeMetric)))
            {
                h.Th(DashFormatCamelCaseName(contentTypeMetric.ToString()));
            }

            h.TrEnd();
            return h.ToString();
        }

        /// <summary>
        /// Emits one row whose cells line up with GetMonitorHeader. A missing content type metric
        /// is passed as null, so every row has the same number of cells.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var h = new HtmlWriter();
            h.Tr()
                .Td(Id)
                .Td(Type.ToString())
                .Td(ContentType.ToString())
                .Td(ZoneId)
                .Td(ProviderId)
                .Td(ProviderTypeId)
                .Td(ProductId)
                .Td(Host)
                .Td(HostHashDJB2)
                .Td(UrlPath)
                .Td(IsSecure)
                .Td(MainThreadExecution)
                .Td(TransferSize)
                .Td(TransferTime)
                .Td(LongJsTasks)
                .Td(ResponseCode);
            foreach (AvailableContentTypeMetric contentTypeMetric in Enum.GetValues(typeof(AvailableContentTypeMetric)))
            {
                var value = GetContentTypeMetricValue(contentTypeMetric);
                h.Td(value);
            }

            h.TrEnd();
            return h.ToString();
        }

        /// <summary>
        /// Goes through the copy constructor, so the clone has its own metrics dictionary and no
        /// parent.
        /// </summary>
        public object Clone()
        {
            var copy = new WebPageTestRunDetailsRequestRecord(this);
            return copy;
        }

        /// <summary>
        /// Feeds one metric of this request into the measurement. The four timing metrics pass
        /// their nullable value directly, and the 18 content metrics are looked up through
        /// GetMetricValue. Any other metric type returns false without touching the measurement.
        /// </summary>
        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            bool result = false;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.MainThreadExecution:
                    result = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, MainThreadExecution);
                    break;
                case AvailablePartitionTestReportMetricType.TransferSize:
                    result = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, TransferSize);
                    break;
                case AvailablePartitionTestReportMetricType.TransferTime:
                    result = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, TransferTime);
                    break;
                case AvailablePartitionTestReportMetricType.LongJSTasks:
                    result = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, LongJsTasks);
                    break;
                case AvailablePartitionTestReportMetricType.ResponseContentCountImage:
                case AvailablePartitionTestReportMetricType.ResponseContentCountScript:
                case AvailablePartitionTestReportMetricType.ResponseContentCountHtml:
                case AvailablePartitionTestReportMetricType.ResponseContentCountCss:
                case AvailablePartitionTestReportMetricType.ResponseContentCountXml:
                case AvailablePartitionTestReportMetricType.ResponseContentCountFlash:
                case AvailablePartitionTestReportMetricType.ResponseContentCountMedia:
                case AvailablePartitionTestReportMetricType.ResponseContentCountOther:
                case AvailablePartitionTestReportMetricType.ResponseContentCountFont:
                case AvailablePartitionTestReportMetricType.ResponseContentSizeImage:
                case AvailablePartitionTestReportMetricType.ResponseContentSizeScript:
                case AvailablePartitionTestReportMetricType.ResponseContentSizeHtml:
                case AvailablePartitionTestReportMetricType.ResponseContentSizeCss:
                case AvailablePartitionTestReportMetricType.ResponseContentSizeXml:
                case AvailablePartitionTestReportMetricType.ResponseContentSizeFlash:
                case AvailablePartitionTestReportMetricType.ResponseContentSizeMedia:
                case AvailablePartitionTestReportMetricType.ResponseContentSizeOther:
                case AvailablePartitionTestReportMetricType.ResponseContentSizeFont:
                    // helperData is passed along, though GetMetricValue does not read it.
                    var rawValue = GetMetricValue(metricType, helperData);
                    result = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, rawValue);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Maps a report metric type to this record's value as a double. Types not listed, and
        /// values not set, give null.
        /// </summary>
        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? value = null;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.MainThreadExecution:
                    value = MainThreadExecution;
                    break;
                case AvailablePartitionTestReportMetricType.TransferSize:
                    value = TransferSize;
                    break;
                case AvailablePartitionTestReportMetricType.TransferTime:
                    value = TransferTime;
                    break;
                case AvailablePartitionTestReportMetricType.LongJSTasks:
                    value = LongJsTasks;
                    break;
                // The ResponseContentCount metrics read the ContentTypes keys, and the
                // ResponseContentSize metrics read the ContentTypeBytes keys. AggregateMeasurement
                // reads through this method, so any remap has to happen here.
                case AvailablePartitionTestReportMetricType.ResponseContentCountImage:
                    value = GetContentTypeMetricValue(AvailableContentTypeMetric.ContentTypesImage);
                    break;
                case AvailablePartitionTestReportMetricType.ResponseContentCountScript:
                    value = GetContentTypeMetricValue(AvailableContentTypeMetric.ContentTypesScript);
                    break;
                case AvailablePartitionTestReportMetricType.ResponseContentCountHtml:
                    value = GetContentTypeMetricValue(AvailableContentTypeMetric.ContentTypesHtml);
                    break;
                case AvailablePartitionTestReportMetricType.ResponseContentCountCss:
                    value = GetContentTypeMetricValue(AvailableContentTypeMetric.ContentTypesCss);
                    break;
                case AvailablePartitionTestReportMetricType.ResponseContentCountXml:
                    value = GetContentTypeMetricValue(AvailableContentTypeMetric.ContentTypesXml);
                    break;
                case AvailablePartitionTestReportMetricType.ResponseContentCountFlash:
                    value = GetContentTypeMetricValue(AvailableContentTypeMetric.ContentTypesFlash);
                    break;
                case AvailablePartitionTestReportMetricType.ResponseContentCountMedia:
                    value = GetContentTypeMetricValue(AvailableContentTypeMetric.ContentTypesMedia);
                    break;
                case AvailablePartitionTestReportMetricType.ResponseContentCountOther:
                    value = GetContentTypeMetricValue(AvailableContentTypeMetric.ContentTypesOther);
                    break;
                case AvailablePartitionTestReportMetricType.ResponseContentCountFont:
                    value = GetContentTypeMetricValue(AvailableContentTypeMetric.ContentTypesFont);
                    break;
                case AvailablePartitionTestReportMetricType.ResponseContentSizeImage:
                    value = GetContentTypeMetricValue(AvailableContentTypeMetric.ContentTypeBytesImage);
                    break;
                case AvailablePartitionTestReportMetricType.ResponseContentSizeScript:
                    value = GetContentTypeMetricValue(AvailableContentTypeMetric.ContentTypeBytesScript);
                    break;
                case AvailablePartitionTestReportMetricType.ResponseContentSizeHtml:
                    value = GetContentTypeMetricValue(AvailableContentTypeMetric.ContentTypeBytesHtml);
                    break;
                case AvailablePartitionTestReportMetricType.ResponseContentSizeCss:
                    value = GetContentTypeMetricValue(AvailableContentTypeMetric.ContentTypeBytesCss);
                    break;
                case AvailablePartitionTestReportMetricType.ResponseContentSizeXml:
                    value = GetContentTypeMetricValue(AvailableContentTypeMetric.ContentTypeBytesXml);
                    break;
                case AvailablePartitionTestReportMetricType.ResponseContentSizeFlash:
                    value = GetContentTypeMetricValue(AvailableContentTypeMetric.ContentTypeBytesFlash);
                    break;
                case AvailablePartitionTestReportMetricType.ResponseContentSizeMedia:
                    value = GetContentTypeMetricValue(AvailableContentTypeMetric.ContentTypeBytesMedia);
                    break;
                case AvailablePartitionTestReportMetricType.ResponseContentSizeOther:
                    value = GetContentTypeMetricValue(AvailableContentTypeMetric.ContentTypeBytesOther);
                    break;
                case AvailablePartitionTestReportMetricType.ResponseContentSizeFont:
                    value = GetContentTypeMetricValue(AvailableContentTypeMetric.ContentTypeBytesFont);
                    break;
            }

            return value;
        }

        /// <summary>
        /// Orders by Id alone; other has to be non-null.
        /// </summary>
        public int CompareTo(WebPageTestRunDetailsRequestRecord other)
        {
            return Id.CompareTo(other.Id);
        }

        /// <summary>
        /// Returns null when the key is absent, which keeps "no metric" apart from a stored 0.
        /// Expects ContentTypeMetrics to be non-null.
        /// </summary>
        private int? GetContentTypeMetricValue(AvailableContentTypeMetric contentTypeMetric)
        {
            return ContentTypeMetrics.TryGetValue((byte) contentTypeMetric, out var value) ? value : (int?) null;
        }

        /// <summary>
        /// Clearing the hash makes the binary writer fall back to writing the Host text.
        /// </summary>
        public void ForceHostNameSerialization()
        {
            HostHashDJB2 = null;
        }

        /// <summary>
        /// Use to discard <see cref="Host"/> value when cached since <see cref="HostHashDJB2"/> is set.
        /// </summary>
        internal void PrepareForCache()
        {
            // Host is dropped only when a hash is present, so a record without a hash keeps its
            // host name. After this, JSON output holds only the hash key and GetUrl returns the
            // path without a host.
            if (HostHashDJB2 != null && !string.IsNullOrEmpty(Host))
                Host = null;
        }

        /// <summary>
        /// Sets the host text and clears the hash, so the name set here is what gets serialized.
        /// </summary>
        public void SetHostName(string host)
        {
            Host = host;
            // Names longer than 1000 characters are cut to the first 1000; null and empty pass
            // through unchanged.
            if (!string.IsNullOrEmpty(Host) && Host.Length > 1000)
                Host = Host.Substring(0, 1000);

            ForceHostNameSerialization();
        }

        /// <summary>
        /// Gives the key value for an alert group filter. The eight dimensions this record knows
        /// are answered as in GetDimension; any other filter type goes to the parent run. Returns
        /// null when the type is unknown and no parent is set.
        /// </summary>
        public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            object o = null;
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.ZoneId:
                    o = ZoneId;
                    break;
                case AvailableLightCustomReportNonDateKey.Url:
                    o = GetUrl();
                    break;
                case AvailableLightCustomReportNonDateKey.Host:
                    o = Host;
                    break;
                case AvailableLightCustomReportNonDateKey.ProviderId:
                    o = ProviderId.GetValueOrDefault();
                    break;
                case AvailableLightCustomReportNonDateKey.ProviderTypeId:
                    o = ProviderTypeId.GetValueOrDefault();
                    break;
                case AvailableLightCustomReportNonDateKey.ProductId:
                    o = ProductId.GetValueOrDefault();
                    break;
                case AvailableLightCustomReportNonDateKey.ContentType:
                    o = (byte) ContentType;
                    break;
                case AvailableLightCustomReportNonDateKey.RequestType:
                    o = (byte) Type;
                    break;
                default:
                    // The parent's result is a pair, and only its second item is used as the key.
                    if (_parent != null)
                        o = Parent.GetRunDimensionKey(filter).Item2;

                    break;
            }

            return o;
        }

        /// <summary>
        /// Joins host and path without a scheme: Host "a.com" and UrlPath "/x" give "a.com/x". The
        /// override is used only when Host is null, and with neither set the result is just "/x". A
        /// null UrlPath adds nothing.
        /// </summary>
        public string GetUrl(string hostOverride = null)
        {
            return (Host ?? hostOverride ?? string.Empty) + UrlPath;
        }

        /// <summary>
        /// Writes a one-byte count followed by key byte and Int32 value pairs; a null dictionary is
        /// written as count 0. Entries follow the dictionary's enumeration order, and
        /// ReadDictionary1 reads them back.
        /// </summary>
        public void WriteDictionary1(BinaryWriter writer, IDictionary<byte, int> dictionary)
        {
            // The count is stored in a single byte.
            var count = (byte) (dictionary?.Count ?? 0);
            writer.Write(count);

            if (0 < count)
            {
                foreach (var keyValuePair in dictionary)
                {
                    writer.Write(keyValuePair.Key);
                    writer.Write(keyValuePair.Value);
                }
            }
        }

        /// <summary>
        /// Reads a one-byte count, then that many key byte and Int32 value pairs. The target must
        /// not be null.
        /// </summary>
        public void ReadDictionary1(BinaryReader reader, IDictionary<byte, int> dictionary)
        {
            var length = reader.ReadByte();
            // Clearing first makes the dictionary hold exactly the stored entries, even when a
            // reused record is read into.
            dictionary.Clear();
            if (0 < length)
            {
                for (int i = 0; i < length; i++)
                {
                    byte key = reader.ReadByte();
                    // Duplicate keys in the stream overwrite, so the last pair read wins.
                    dictionary[key] = reader.ReadInt32();
                }
            }
        }
    }
}
