/*
 * Converts between parallel enum families used by the front end, the display layer and the backend
 * reports, such as test frequencies, monitor types, test types, report breakdowns and network
 * types. The static constructor allocates every lookup dictionary and then runs the Build methods
 * that fill them, so the tables are in place before any conversion runs. Two-way tables are filled
 * through Mirror, which writes both directions in one call, and one-way tables are assigned
 * directly. Conversions read the tables through StrictRetrieveValue, which throws on a missing
 * key, or through the RetrieveValue overloads, which return null or a caller-supplied default. A
 * few conversions use switch statements or numeric enum casts instead.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    using MivoRia.Hawk.Common.Interfaces.FrontEnd.DataTransferObjects.Search;
    using System;
    using System.Collections.Generic;

    public static partial class EnumConversion
    {
        /// <summary>
        /// Maps each display test type to the group that ToMonitorTypeGroup starts from. Several
        /// test types share a group, so this table is one-way and has no reverse.
        /// </summary>
        private static Dictionary<AvailableDisplayTestType, AvailableMonitorTypeGroup> _testTypeToMonitorTypeGroup;
        /// <summary>
        /// Readonly and keyed by display monitor type; each value holds the header types that
        /// monitor cannot use. Several keys point at the same HashSet instance, so a change to one
        /// key's set shows up under every key that shares it.
        /// </summary>
        private static readonly Dictionary<AvailableDisplayMonitorType, HashSet<AvailableRequestHeaderType>> _unavailableRequestHeaderTypes;
        /// <summary>
        /// Filled together with _testFrequencyToDisplay through Mirror, so the two stay exact
        /// inverses as long as every entry is added that way.
        /// </summary>
        private static Dictionary<AvailableDisplayTestFrequency, AvailableTestFrequency> _displayToTestFrequency;
        private static Dictionary<AvailableTestFrequency, AvailableDisplayTestFrequency> _testFrequencyToDisplay;
        private static Dictionary<AvailableInstantMonitorType, AvailableMonitorType> _instantToMonitorType;
        private static Dictionary<AvailableMonitorType, AvailableInstantMonitorType> _monitorToInstantType;
        private static Dictionary<AvailableDisplayTestType, TestModuleTypeSearchValue> _displayToSearchTestType;
        /// <summary>
        /// Public, non-readonly list of Apdex and its four percentile buckets as report data types,
        /// assigned by the static constructor.
        /// </summary>
        public static IList<AvailablePartitionTestReportMetricDataType> PartitionApdexMetrics;
        /// <summary>
        /// Chart-side counterpart of PartitionApdexMetrics, but in a different order, so positions
        /// in the two lists do not line up: index 1 here is SatisfiedPercent, while index 1 there
        /// is ApdexPercentileFrustrated.
        /// </summary>
        public static IList<AvailableChartSyntheticMetricType> ApdexMetrics;
        /// <summary>
        /// Metric tables between backend report metric types and the two chart metric enums,
        /// AvailableChartRealMetricType and AvailableChartSyntheticMetricType, plus tables from
        /// each chart metric to its report data type. The backend-to-chart and chart-to-backend
        /// tables come in inverse pairs, one pair per chart enum.
        /// </summary>
        private static Dictionary<AvailablePartitionTestReportMetricType, AvailableChartRealMetricType> _backendToChartRuMetric; private static Dictionary<AvailablePartitionTestReportMetricType, AvailableChartSyntheticMetricType> _backendToChartSnMetric; private static Dictionary<AvailableChartSyntheticMetricType, AvailablePartitionTestReportMetricType> _chartSnToBackendMetric; private static Dictionary<AvailableChartRealMetricType, AvailablePartitionTestReportMetricType> _chartRuToBackendMetric; private static Dictionary<AvailableChartRealMetricType, AvailablePartitionTestReportMetricDataType> _chartRuMetricToReportDataType; private static Dictionary<AvailableChartSyntheticMetricType, AvailablePartitionTestReportMetricDataType> _chartSnMetricToReportDataType;
        /// <summary>
        /// Tables that link report breakdowns, chart dimensions, chart breakdowns and glimpse
        /// breakdowns to the light custom report non-date key, mostly as forward and reverse pairs.
        /// _chartBreakdownToDimension and _glimpseBreakdownToDimension have no reverse table.
        /// </summary>
        private static Dictionary<AvailableReportBreakdown, AvailableLightCustomReportNonDateKey> _reportBreakdownToNonDateKey; private static Dictionary<AvailableLightCustomReportNonDateKey, AvailableReportBreakdown> _reportNonDateKeyToBreakdown; private static Dictionary<AvailableChartDimension, AvailableLightCustomReportNonDateKey> _chartDimensionToNonDateKey; private static Dictionary<AvailableLightCustomReportNonDateKey, AvailableChartDimension> _reportNonDateKeyTochartDimension; private static Dictionary<AvailableChartBreakdown, AvailableChartDimension> _chartBreakdownToDimension; private static Dictionary<AvailableGlimpseBreakdown, AvailableGlimpseDimension> _glimpseBreakdownToDimension; private static Dictionary<AvailableGlimpseBreakdown, AvailableLightCustomReportNonDateKey> _glimpseBreakdownToReportNonDateKey; private static Dictionary<AvailableLightCustomReportNonDateKey, AvailableGlimpseBreakdown> _reportNonDateKeyToGlimpseBreakdown; private static Dictionary<AvailableChartBreakdown, AvailableLightCustomReportNonDateKey> _chartBreakdownToReportNonDateKey; private static Dictionary<AvailableLightCustomReportNonDateKey, AvailableChartBreakdown> _reportNonDateKeyTochartBreakdown;
        /// <summary>
        /// Keyed by a plain int rather than an enum, so any integer can be looked up, but only the
        /// values the build step inserts will resolve.
        /// </summary>
        private static Dictionary<int, AvailablePartitionTestReportMetricType> _alertSubTypeToBackendMetricType;
        /// <summary>
        /// Forms a forward and reverse pair with the next field, between glimpse report types and
        /// partition report types.
        /// </summary>
        private static Dictionary<AvailableGlimpseReportType, AvailablePartitionTestReportType> _glimpseReportTypeToPartionReportType;
        private static Dictionary<AvailablePartitionTestReportType, AvailableGlimpseReportType> _partionReportTypeToGlimpseReportType;
        

        /// <summary>
        /// Runs once, before the first use of any member. It must allocate each dictionary before
        /// the Build call that fills it, or that call throws NullReferenceException. Any exception
        /// thrown here surfaces as TypeInitializationException and leaves the class unusable for
        /// the rest of the process.
        /// </summary>
        static EnumConversion()
        {
            // Assigned here because a static readonly field can only be set by its initializer or
            // the static constructor. The builder returns a finished dictionary instead of filling
            // one allocated beforehand.
            _unavailableRequestHeaderTypes = BuildUnavailableRequestHeaderTypesMapping();
            _displayToTestFrequency = new Dictionary<AvailableDisplayTestFrequency, AvailableTestFrequency>();
            _testFrequencyToDisplay = new Dictionary<AvailableTestFrequency, AvailableDisplayTestFrequency>();
            _instantToMonitorType = new Dictionary<AvailableInstantMonitorType, AvailableMonitorType>();
            _monitorToInstantType = new Dictionary<AvailableMonitorType, AvailableInstantMonitorType>();
            _displayToSearchTestType = new Dictionary<AvailableDisplayTestType, TestModuleTypeSearchValue>();
            PartitionApdexMetrics = new List<AvailablePartitionTestReportMetricDataType>
            {
                AvailablePartitionTestReportMetricDataType.Apdex,
                AvailablePartitionTestReportMetricDataType.ApdexPercentileFrustrated,
                AvailablePartitionTestReportMetricDataType.ApdexPercentileNotFrustrated,
                AvailablePartitionTestReportMetricDataType.ApdexPercentileSatisfied,
                AvailablePartitionTestReportMetricDataType.ApdexPercentileTolerating
            };
            ApdexMetrics = new List<AvailableChartSyntheticMetricType>
            {
                AvailableChartSyntheticMetricType.Apdex,
                AvailableChartSyntheticMetricType.SatisfiedPercent,
                AvailableChartSyntheticMetricType.ToleratingPercent,
                AvailableChartSyntheticMetricType.FrustratedPercent,
                AvailableChartSyntheticMetricType.NotFrustratedPercent
            };
            _backendToChartRuMetric = new Dictionary<AvailablePartitionTestReportMetricType, AvailableChartRealMetricType>(); _backendToChartSnMetric = new Dictionary<AvailablePartitionTestReportMetricType, AvailableChartSyntheticMetricType>(); _chartSnToBackendMetric = new Dictionary<AvailableChartSyntheticMetricType, AvailablePartitionTestReportMetricType>(); _chartRuToBackendMetric = new Dictionary<AvailableChartRealMetricType, AvailablePartitionTestReportMetricType>(); _chartRuMetricToReportDataType = new Dictionary<AvailableChartRealMetricType, AvailablePartitionTestReportMetricDataType>(); _chartSnMetricToReportDataType = new Dictionary<AvailableChartSyntheticMetricType, AvailablePartitionTestReportMetricDataType>();
            _reportBreakdownToNonDateKey = new Dictionary<AvailableReportBreakdown, AvailableLightCustomReportNonDateKey>(); _reportNonDateKeyToBreakdown = new Dictionary<AvailableLightCustomReportNonDateKey, AvailableReportBreakdown>(); _chartDimensionToNonDateKey = new Dictionary<AvailableChartDimension, AvailableLightCustomReportNonDateKey>(); _reportNonDateKeyTochartDimension = new Dictionary<AvailableLightCustomReportNonDateKey, AvailableChartDimension>(); _chartBreakdownToDimension = new Dictionary<AvailableChartBreakdown, AvailableChartDimension>(); _glimpseBreakdownToDimension = new Dictionary<AvailableGlimpseBreakdown, AvailableGlimpseDimension>(); _glimpseBreakdownToReportNonDateKey = new Dictionary<AvailableGlimpseBreakdown, AvailableLightCustomReportNonDateKey>(); _reportNonDateKeyToGlimpseBreakdown = new Dictionary<AvailableLightCustomReportNonDateKey, AvailableGlimpseBreakdown>(); _chartBreakdownToReportNonDateKey = new Dictionary<AvailableChartBreakdown, AvailableLightCustomReportNonDateKey>(); _reportNonDateKeyTochartBreakdown = new Dictionary<AvailableLightCustomReportNonDateKey, AvailableChartBreakdown>();
            _alertSubTypeToBackendMetricType = new Dictionary<int, AvailablePartitionTestReportMetricType>();
            _glimpseReportTypeToPartionReportType = new Dictionary<AvailableGlimpseReportType, AvailablePartitionTestReportType>();
            _partionReportTypeToGlimpseReportType = new Dictionary<AvailablePartitionTestReportType, AvailableGlimpseReportType>();
            // Allocated last among the tables, but still ahead of
            // BuildTestTypeToMonitorTypeGroupMapping on the next line, which writes into it.
            _testTypeToMonitorTypeGroup = new Dictionary<AvailableDisplayTestType, AvailableMonitorTypeGroup>();
            BuildTestTypeToMonitorTypeGroupMapping();
            BuildTestToDisplayFrequecyMapping();
            BuildInstantToMonitorTypeMapping();
            BuildDisplayToSearchTestTypeMapping();
            BuildChartMetricMapping();
            BuildChartMetricToReportDataTypeMapping();
            BuildReportBreakdownToNonDateKeyMapping();
            BuildChartDimensionToNonDateKeyMapping();
            BuildChartBreakdownToDimensionMapping();
            BuildChartBreakdownToReportNonDateKeyMapping();
            BuildAlertSubTypeToBackendMetricMapping();
            BuildGlimpseBreakdownToDimensionMapping();
            BuildGlimpseBreakdownToReportNonDateKeyMapping(); BuildGlimpseReportTypeToPartitionReportTypeMapping();
        }

        /// <summary>
        /// Stores one pair in both directions: toSecond maps firstType to secondType, and toFirst
        /// maps it back. The indexer overwrites existing keys. If two first values are mirrored to
        /// the same second value, both forward entries are kept, but the reverse entry points at
        /// the later first value.
        /// </summary>
        private static void Mirror<T, R>(T firstType, R secondType, Dictionary<R, T> toFirst, Dictionary<T, R> toSecond)
        {
            toFirst[secondType] = firstType;
            toSecond[firstType] = secondType;
        }

        /// <summary>
        /// Used for conversions that have no fallback. A missing key throws NotSupportedException
        /// with no message, so an unmapped enum member fails at the call instead of producing a
        /// default. The key is looked up twice, once by ContainsKey and once by the indexer.
        /// </summary>
        private static T StrictRetrieveValue<T, R>(Dictionary<R, T> lookup, R value) where T : struct where R : struct
        {
            if (lookup.ContainsKey(value))
            {
                return lookup[value];
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the key is absent. T is constrained to struct so
        /// that the result can be Nullable&lt;T&gt;.
        /// </summary>
        private static T? RetrieveValue<T, R>(Dictionary<R, T> lookup, R value) where T : struct where R : struct
        {
            if (lookup.ContainsKey(value))
            {
                return lookup[value];
            }
            return null;
        }

        /// <summary>
        /// Same lookup, but with a fallback chosen by the caller. ToTestFrequency and
        /// ToTestDisplayFrequency pass their None members, so any unmapped input, including None
        /// itself, comes back as None.
        /// </summary>
        private static T RetrieveValue<T, R>(Dictionary<R, T> lookup, R value, T defaultValue) where T : struct where R : struct
        {
            if (lookup.ContainsKey(value))
            {
                return lookup[value];
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns the same dictionary instance that MonitorToBannedRequestHeaders reads, typed as
        /// IDictionary. Nothing is copied, so edits to the dictionary or to its sets change later
        /// lookups.
        /// </summary>
        public static IDictionary<AvailableDisplayMonitorType, HashSet<AvailableRequestHeaderType>> UnavailableRequestHeaderTypes
        {
            get
            {
                return _unavailableRequestHeaderTypes;
            }
        }

        /// <summary>
        /// HtmlCode maps to the Transaction group and Bulk to the Web group, and both WebPageTest
        /// test types share the WebPageTest group. A display test type missing here makes
        /// ToMonitorTypeGroup throw NotSupportedException for that type.
        /// </summary>
        private static void BuildTestTypeToMonitorTypeGroupMapping()
        {
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.HtmlCode] = AvailableMonitorTypeGroup.Transaction;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.Dns] = AvailableMonitorTypeGroup.Dns;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.Ftp] = AvailableMonitorTypeGroup.Ftp;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.Tcp] = AvailableMonitorTypeGroup.Tcp;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.Smtp] = AvailableMonitorTypeGroup.Smtp;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.Ping] = AvailableMonitorTypeGroup.Ping;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.Web] = AvailableMonitorTypeGroup.Web;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.Transaction] = AvailableMonitorTypeGroup.Transaction;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.Api] = AvailableMonitorTypeGroup.Api;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.Streaming] = AvailableMonitorTypeGroup.Streaming;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.Ssh] = AvailableMonitorTypeGroup.Ssh;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.TraceRoute] = AvailableMonitorTypeGroup.TraceRoute;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.WebSocket] = AvailableMonitorTypeGroup.WebSocket;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.Ntp] = AvailableMonitorTypeGroup.Ntp;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.Imap] = AvailableMonitorTypeGroup.Imap;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.Mqtt] = AvailableMonitorTypeGroup.Mqtt;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.Bulk] = AvailableMonitorTypeGroup.Web;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.Ssl] = AvailableMonitorTypeGroup.Ssl;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.Wifi] = AvailableMonitorTypeGroup.Wifi;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.Bgp] = AvailableMonitorTypeGroup.Bgp;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.NodeToNode] = AvailableMonitorTypeGroup.NodeToNode;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.Bandwidth] = AvailableMonitorTypeGroup.Bandwidth;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.WebPageTestWeb] = AvailableMonitorTypeGroup.WebPageTest;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.WebPageTestTransaction] = AvailableMonitorTypeGroup.WebPageTest;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.Playwright] = AvailableMonitorTypeGroup.Playwright;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.Puppeteer] = AvailableMonitorTypeGroup.Puppeteer;
        }

        /// <summary>
        /// Builds the header types each display monitor type cannot use. ChromeBrowser and Mobile
        /// share one set instance, and Emulated, Object, Playback and MobilePlayback share another.
        /// mobileBrowsingTypes and wsTypes hold the same four members but are separate instances,
        /// so Api and WebSocket do not share a set. A monitor type with no key here makes
        /// MonitorToBannedRequestHeaders return null.
        /// </summary>
        private static Dictionary<AvailableDisplayMonitorType, HashSet<AvailableRequestHeaderType>> BuildUnavailableRequestHeaderTypesMapping()
        {
            HashSet<AvailableRequestHeaderType> browserTypes = new HashSet<AvailableRequestHeaderType> { AvailableRequestHeaderType.Connection };
            HashSet<AvailableRequestHeaderType> firefoxTypes = new HashSet<AvailableRequestHeaderType> { AvailableRequestHeaderType.DnsResolverOverride, AvailableRequestHeaderType.RequestDelay };
            HashSet<AvailableRequestHeaderType> copiedBrowserTypes = new HashSet<AvailableRequestHeaderType>
            {
                AvailableRequestHeaderType.Connection,
                AvailableRequestHeaderType.DnsResolverOverride
            };
            HashSet<AvailableRequestHeaderType> mobileBrowsingTypes = new HashSet<AvailableRequestHeaderType>
            {
                AvailableRequestHeaderType.Connection,
                AvailableRequestHeaderType.DnsResolverOverride,
                AvailableRequestHeaderType.RequestBlock,
                AvailableRequestHeaderType.RequestOverride
            };
            HashSet<AvailableRequestHeaderType> wsTypes = new HashSet<AvailableRequestHeaderType>
            {
                AvailableRequestHeaderType.Connection,
                AvailableRequestHeaderType.DnsResolverOverride,
                AvailableRequestHeaderType.RequestBlock,
                AvailableRequestHeaderType.RequestOverride
            };
            // The collection initializer calls Add, which throws ArgumentException on a repeated
            // key, so each monitor type may appear only once in this list.
            return new Dictionary<AvailableDisplayMonitorType, HashSet<AvailableRequestHeaderType>>
            {
                { AvailableDisplayMonitorType.IEBrowser, browserTypes },
                { AvailableDisplayMonitorType.ChromeBrowser, firefoxTypes },
                { AvailableDisplayMonitorType.Mobile, firefoxTypes },
                { AvailableDisplayMonitorType.Emulated, copiedBrowserTypes },
                { AvailableDisplayMonitorType.Object, copiedBrowserTypes },
                { AvailableDisplayMonitorType.Playback, copiedBrowserTypes },
                { AvailableDisplayMonitorType.MobilePlayback, copiedBrowserTypes },
                { AvailableDisplayMonitorType.Api, mobileBrowsingTypes },
                { AvailableDisplayMonitorType.WebSocket, wsTypes }
            };
        }

        /// <summary>
        /// A null test type yields Synthetic. Otherwise the strict lookup replaces Synthetic with
        /// the mapped group, and it throws NotSupportedException for an unmapped type. When strict
        /// is false and the input is Web, Transaction, Api, WebSocket or Playwright, the Real flag
        /// is added.
        /// </summary>
        public static AvailableMonitorTypeGroup ToMonitorTypeGroup(AvailableDisplayTestType? testType, bool strict)
        {
            AvailableMonitorTypeGroup testTypeGroup = AvailableMonitorTypeGroup.Synthetic;
            if (testType.HasValue)
            {
                testTypeGroup = StrictRetrieveValue(_testTypeToMonitorTypeGroup, testType.Value);
                // The check is made on the input test type, not on the mapped group. For example,
                // Web gives Web | Real, but Bulk, which also maps to the Web group, stays plain
                // Web. HtmlCode likewise stays Transaction without Real.
                if (!strict && (testType == AvailableDisplayTestType.Web || testType == AvailableDisplayTestType.Transaction || testType == AvailableDisplayTestType.Api || testType == AvailableDisplayTestType.WebSocket || testType == AvailableDisplayTestType.Playwright))
                {
                    // Combined with |=, so AvailableMonitorTypeGroup values are used as bit flags,
                    // and the result carries both the specific group and Real.
                    testTypeGroup |= AvailableMonitorTypeGroup.Real;
                }
            }
            return testTypeGroup;
        }

        /// <summary>
        /// Returns null rather than an empty set for monitor types without an entry, so callers
        /// must check for null before enumerating. The returned set is the shared instance held in
        /// the table, not a copy.
        /// </summary>
        public static HashSet<AvailableRequestHeaderType> MonitorToBannedRequestHeaders(AvailableDisplayMonitorType monitorType)
        {
            if (!_unavailableRequestHeaderTypes.ContainsKey(monitorType))
            {
                return null;
            }
            return _unavailableRequestHeaderTypes[monitorType];
        }

        /// <summary>
        /// Mirror takes the display value as its first argument and the backend value as its
        /// second, so _testFrequencyToDisplay is passed as toFirst and _displayToTestFrequency as
        /// toSecond. Each of the seventeen pairs links members that have the same name.
        /// </summary>
        private static void BuildTestToDisplayFrequecyMapping()
        {
            Mirror(AvailableDisplayTestFrequency.Minutes1, AvailableTestFrequency.Minutes1, _testFrequencyToDisplay, _displayToTestFrequency);
            Mirror(AvailableDisplayTestFrequency.Minutes2, AvailableTestFrequency.Minutes2, _testFrequencyToDisplay, _displayToTestFrequency);
            Mirror(AvailableDisplayTestFrequency.Minutes3, AvailableTestFrequency.Minutes3, _testFrequencyToDisplay, _displayToTestFrequency);
            Mirror(AvailableDisplayTestFrequency.Minutes4, AvailableTestFrequency.Minutes4, _testFrequencyToDisplay, _displayToTestFrequency);
            Mirror(AvailableDisplayTestFrequency.Minutes5, AvailableTestFrequency.Minutes5, _testFrequencyToDisplay, _displayToTestFrequency);
            Mirror(AvailableDisplayTestFrequency.Minutes10, AvailableTestFrequency.Minutes10, _testFrequencyToDisplay, _displayToTestFrequency);
            Mirror(AvailableDisplayTestFrequency.Minutes15, AvailableTestFrequency.Minutes15, _testFrequencyToDisplay, _displayToTestFrequency);
            Mirror(AvailableDisplayTestFrequency.Minutes20, AvailableTestFrequency.Minutes20, _testFrequencyToDisplay, _displayToTestFrequency);
            Mirror(AvailableDisplayTestFrequency.Minutes30, AvailableTestFrequency.Minutes30, _testFrequencyToDisplay, _displayToTestFrequency);
            Mirror(AvailableDisplayTestFrequency.Minutes60, AvailableTestFrequency.Minutes60, _testFrequencyToDisplay, _displayToTestFrequency);
            Mirror(AvailableDisplayTestFrequency.Hours2, AvailableTestFrequency.Hours2, _testFrequencyToDisplay, _displayToTestFrequency);
            Mirror(AvailableDisplayTestFrequency.Hours3, AvailableTestFrequency.Hours3, _testFrequencyToDisplay, _displayToTestFrequency);
            Mirror(AvailableDisplayTestFrequency.Hours4, AvailableTestFrequency.Hours4, _testFrequencyToDisplay, _displayToTestFrequency);
            Mirror(AvailableDisplayTestFrequency.Hours6, AvailableTestFrequency.Hours6, _testFrequencyToDisplay, _displayToTestFrequency);
            Mirror(AvailableDisplayTestFrequency.Hours8, AvailableTestFrequency.Hours8, _testFrequencyToDisplay, _displayToTestFrequency);
            Mirror(AvailableDisplayTestFrequency.Hours12, AvailableTestFrequency.Hours12, _testFrequencyToDisplay, _displayToTestFrequency);
            Mirror(AvailableDisplayTestFrequency.Hours24, AvailableTestFrequency.Hours24, _testFrequencyToDisplay, _displayToTestFrequency);
        }

        /// <summary>
        /// An unmapped display frequency returns AvailableTestFrequency.None instead of throwing.
        /// </summary>
        public static AvailableTestFrequency ToTestFrequency(AvailableDisplayTestFrequency frequency)
        {
            return RetrieveValue(_displayToTestFrequency, frequency, AvailableTestFrequency.None);
        }

        /// <summary>
        /// Reverse of ToTestFrequency over the same mirrored pairs, with
        /// AvailableDisplayTestFrequency.None as the fallback.
        /// </summary>
        public static AvailableDisplayTestFrequency ToTestDisplayFrequency(AvailableTestFrequency frequency)
        {
            return RetrieveValue(_testFrequencyToDisplay, frequency, AvailableDisplayTestFrequency.None);
        }

        /// <summary>
        /// Converts by numeric value, not by name. The display member's number is checked against
        /// the members defined in AvailableMonitorType and, if it is defined there, converted
        /// through a byte. A number with no member in the target enum gives null.
        /// </summary>
        public static AvailableMonitorType? ToMonitorType(AvailableDisplayMonitorType displayMonitor)
        {
            if (Enum.IsDefined(typeof(AvailableMonitorType), (int)displayMonitor))
            {
                return (AvailableMonitorType)Enum.ToObject(typeof(AvailableMonitorType), (byte)displayMonitor);
            }
            return null;
        }

        /// <summary>
        /// Overload with the same name that runs the other way, from AvailableMonitorType to
        /// AvailableDisplayMonitorType. The enum type of the argument decides which overload runs.
        /// </summary>
        public static AvailableDisplayMonitorType? ToMonitorType(AvailableMonitorType displayMonitor)
        {
            if (Enum.IsDefined(typeof(AvailableDisplayMonitorType), (int)displayMonitor))
            {
                return (AvailableDisplayMonitorType)Enum.ToObject(typeof(AvailableDisplayMonitorType), (byte)displayMonitor);
            }
            return null;
        }

        /// <summary>
        /// Uses an explicit switch instead of the numeric conversion or the instant/monitor tables,
        /// so each supported member is listed by name. A display type without a case, such as
        /// WebSocket, returns null.
        /// </summary>
        public static AvailableInstantMonitorType? ToInstantMonitorType(AvailableDisplayMonitorType displayMonitorType)
        {
            switch (displayMonitorType)
            {
                case AvailableDisplayMonitorType.Object:
                    return AvailableInstantMonitorType.Object;
                case AvailableDisplayMonitorType.Emulated:
                    return AvailableInstantMonitorType.Emulated;
                case AvailableDisplayMonitorType.IEBrowser:
                    return AvailableInstantMonitorType.IEBrowser;
                case AvailableDisplayMonitorType.ChromeBrowser:
                    return AvailableInstantMonitorType.ChromeBrowser;
                case AvailableDisplayMonitorType.DnsDirect:
                    return AvailableInstantMonitorType.DnsDirect;
                case AvailableDisplayMonitorType.DnsExperience:
                    return AvailableInstantMonitorType.DnsExperience;
                case AvailableDisplayMonitorType.Playback:
                    return AvailableInstantMonitorType.Playback;
                case AvailableDisplayMonitorType.MobilePlayback:
                    return AvailableInstantMonitorType.MobilePlayback;
                case AvailableDisplayMonitorType.PingIcmp:
                    return AvailableInstantMonitorType.PingIcmp;
                case AvailableDisplayMonitorType.PingTcp:
                    return AvailableInstantMonitorType.PingTcp;
                case AvailableDisplayMonitorType.PingUdp:
                    return AvailableInstantMonitorType.PingUdp;
                case AvailableDisplayMonitorType.Mobile:
                    return AvailableInstantMonitorType.Mobile;
                case AvailableDisplayMonitorType.Ssh:
                    return AvailableInstantMonitorType.Ssh;
                case AvailableDisplayMonitorType.Ssl:
                    return AvailableInstantMonitorType.Ssl;
                case AvailableDisplayMonitorType.TraceRouteIcmp:
                    return AvailableInstantMonitorType.TraceRouteIcmp;
                case AvailableDisplayMonitorType.TraceRouteTcp:
                    return AvailableInstantMonitorType.TraceRouteTcp;
                case AvailableDisplayMonitorType.TraceRouteUdp:
                    return AvailableInstantMonitorType.TraceRouteUdp;
                case AvailableDisplayMonitorType.Ntp:
                    return AvailableInstantMonitorType.Ntp;
                case AvailableDisplayMonitorType.Imap:
                    return AvailableInstantMonitorType.Imap;
                case AvailableDisplayMonitorType.Mqtt:
                    return AvailableInstantMonitorType.Mqtt;
                case AvailableDisplayMonitorType.Tcp:
                    return AvailableInstantMonitorType.Tcp;
                case AvailableDisplayMonitorType.TcpUdp:
                    return AvailableInstantMonitorType.TcpUdp;
                case AvailableDisplayMonitorType.ShellScript:
                    return AvailableInstantMonitorType.ShellScript;
                case AvailableDisplayMonitorType.Bandwidth:
                    return AvailableInstantMonitorType.Bandwidth;
                case AvailableDisplayMonitorType.Api:
                    return AvailableInstantMonitorType.Api;
                case AvailableDisplayMonitorType.TracerouteQUIC:
                    return AvailableInstantMonitorType.TracerouteQUIC;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps a network type to the AvailableFeatures flag that enables it. EnterpriseLight has
        /// no case here and returns None, because its flag belongs to AvailableFeatures2 and is
        /// returned by ToNetworkTypeFeature2.
        /// </summary>
        public static AvailableFeatures ToNetworkTypeFeature(AvailableSyntheticNetworkType networkType)
        {
            switch (networkType)
            {
                case AvailableSyntheticNetworkType.Backbone:
                    return AvailableFeatures.BackboneEnabled;
                case AvailableSyntheticNetworkType.LastMile:
                    return AvailableFeatures.LastMileEnabled;
                case AvailableSyntheticNetworkType.Wireless:
                    return AvailableFeatures.WirelessEnabled;
                case AvailableSyntheticNetworkType.Private:
                    return AvailableFeatures.PrivateNodeEnabled;
                case AvailableSyntheticNetworkType.Enterprise:
                    return AvailableFeatures.EnterpriseEnabled;
                case AvailableSyntheticNetworkType.PublicCloud:
                    return AvailableFeatures.PublicCloudEnabled;
                default:
                    return AvailableFeatures.None;
            }
        }

        /// <summary>
        /// Covers only EnterpriseLight, and every other network type returns
        /// AvailableFeatures2.None. A caller that needs the complete answer therefore has to
        /// consult both this method and ToNetworkTypeFeature.
        /// </summary>
        public static AvailableFeatures2 ToNetworkTypeFeature2(AvailableSyntheticNetworkType networkType)
        {
            switch (networkType)
            {
                case AvailableSyntheticNetworkType.EnterpriseLight:
                    return AvailableFeatures2.EnterpriseLightEnabled;
                default:
                    return AvailableFeatures2.None;
            }
        }
    }
}
