/*
 * Translates values between the many parallel enums for tests, monitors, frequencies, chart
 * metrics, report metrics, breakdowns, dimensions and report keys. The static constructor creates
 * every lookup dictionary and both Apdex lists, then runs the Build methods, which fill the tables
 * once; the public To... and Convert... methods only read them afterwards. Pairs written through
 * Mirror get both directions at once, while direct assignments add extra keys to one side only, so
 * several inputs can share one output and the reverse lookup returns whichever pair was written
 * last. A lookup that misses returns null, a per-method default, or throws, depending on which
 * retrieval helper or switch the method uses.
 */
using MivoRia.Hawk.Common.Interfaces.FrontEnd.DataTransferObjects.Search;
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// All members are static, and the static constructor runs before the first access to any
    /// member, so the first call to any conversion builds every table at once. Only the constructor
    /// and the Build methods it calls write to the private dictionaries, so after construction they
    /// act as fixed tables. The public Apdex lists and the dictionary exposed by
    /// UnavailableRequestHeaderTypes stay writable by callers.
    /// </summary>
    public static class EnumConversion
    {
        /// <summary>
        /// Maps a display test type to its monitor group. ToMonitorTypeGroup reads it with the
        /// strict helper, so a display test type with no entry makes that method throw instead of
        /// falling back. HtmlCode and Bulk share the Transaction and Web groups rather than having
        /// groups of their own.
        /// </summary>
        private static Dictionary<AvailableDisplayTestType, AvailableMonitorTypeGroup> _testTypeToMonitorTypeGroup;
        /// <summary>
        /// Maps a monitor type to the request header kinds it cannot use. It is the only readonly
        /// field. The sets are stored by reference and several monitor types point at the same set
        /// instance, so a change made through one key shows under the others.
        /// </summary>
        private static readonly Dictionary<AvailableDisplayMonitorType, HashSet<AvailableRequestHeaderType>> _unavailableRequestHeaderTypes;

        /// <summary>
        /// Filled together by BuildTestToDisplayFrequecyMapping, so each display frequency and its
        /// stored frequency are exact inverses. Members outside the fifteen pairs map to None in
        /// either direction.
        /// </summary>
        private static Dictionary<AvailableDisplayTestFrequency, AvailableTestFrequency> _displayToTestFrequency;
        /// <summary>
        /// Reverse half of the frequency pair. It only ever holds the mirror image of the table
        /// above.
        /// </summary>
        private static Dictionary<AvailableTestFrequency, AvailableDisplayTestFrequency> _testFrequencyToDisplay;

        /// <summary>
        /// Filled pair by pair through Mirror, so a round trip through ToMonitorType and
        /// ToInstantTestType returns the starting value for every listed member.
        /// </summary>
        private static Dictionary<AvailableInstantMonitorType, AvailableMonitorType> _instantToMonitorType;
        /// <summary>
        /// Reverse half of the instant/monitor pair, read by ToInstantTestType with IEBrowser as
        /// the fallback.
        /// </summary>
        private static Dictionary<AvailableMonitorType, AvailableInstantMonitorType> _monitorToInstantType;

        /// <summary>
        /// One-way table read by ToTestSearchType. Display test types with no entry fall back to
        /// the Webpage search value.
        /// </summary>
        private static Dictionary<AvailableDisplayTestType, TestModuleTypeSearchValue> _displayToSearchTestType;

        // Apdex is a property of AvailableMetrics.Test.Time (synthetic), but is converted to an abstract Report Metric Data Type in some coordinate systems

        public static IList<AvailablePartitionTestReportMetricDataType> PartitionApdexMetrics;
        /// <summary>
        /// PartitionApdexMetrics lists the report data types, and ApdexMetrics the chart metrics,
        /// that stand for Apdex values on test time. BuildChartMetricMapping iterates ApdexMetrics
        /// to point each member at MirrorApdexMetric, so the list has to be assigned before that
        /// method runs. Both are public, non-readonly fields, so a caller can replace or edit them,
        /// but edits made after construction do not alter the tables already built.
        /// </summary>
        public static IList<AvailableChartSyntheticMetricType> ApdexMetrics;

        /// <summary>
        /// Report metric to real chart metric. Only Mirror calls write it, so it holds the inverse
        /// of the mirrored pairs in _chartRuToBackendMetric and none of that table's one-way
        /// aliases.
        /// </summary>
        private static Dictionary<AvailablePartitionTestReportMetricType, AvailableChartRealMetricType> _backendToChartRuMetric;
        /// <summary>
        /// Report metric to synthetic chart metric, also written only by Mirror. The Apdex and
        /// trace-route packet-loss aliases never reach it; ToChartSyntheticMetric handles them by
        /// data type before reading it.
        /// </summary>
        private static Dictionary<AvailablePartitionTestReportMetricType, AvailableChartSyntheticMetricType> _backendToChartSnMetric;

        /// <summary>
        /// Synthetic chart metric to report metric. It is a superset of the inverse of
        /// _backendToChartSnMetric: besides the mirrored pairs, it holds the five Apdex aliases and
        /// TraceRoutePacketLossPercent. Each of these points at a report metric that is already
        /// mirrored to a different chart metric.
        /// </summary>
        private static Dictionary<AvailableChartSyntheticMetricType, AvailablePartitionTestReportMetricType> _chartSnToBackendMetric;
        /// <summary>
        /// Real chart metric to report metric. Besides the mirrored pairs, it carries five one-way
        /// aliases (TimeToFirstByte, ProcessTime, ScreenViewsCount, ScreenPerVisitCount,
        /// RequestCount), whose report metrics convert back to other chart metrics.
        /// </summary>
        private static Dictionary<AvailableChartRealMetricType, AvailablePartitionTestReportMetricType> _chartRuToBackendMetric;

        /// <summary>
        /// Default report data type for each real chart metric. ToDefaultReportMetricDataType reads
        /// it with Counter as the fallback, so a real metric with no entry behaves as a counter.
        /// </summary>
        private static Dictionary<AvailableChartRealMetricType, AvailablePartitionTestReportMetricDataType> _chartRuMetricToReportDataType;
        /// <summary>
        /// Default report data type for each synthetic chart metric. The Apdex chart metrics get
        /// their own Apdex data types here instead of Average or Counter.
        /// </summary>
        private static Dictionary<AvailableChartSyntheticMetricType, AvailablePartitionTestReportMetricDataType> _chartSnMetricToReportDataType;

        /// <summary>
        /// Report breakdown to report key. It holds the mirrored pairs plus eight synthetic
        /// aliases, while the reverse table below holds only the mirrored pairs; this is why
        /// ToAvailableReportBreakdown needs extra rules to recover those aliases.
        /// </summary>
        private static Dictionary<AvailableReportBreakdown, AvailableLightCustomReportNonDateKey> _reportBreakdownToNonDateKey;
        /// <summary>
        /// Report key to report breakdown, the fallback table for ToAvailableReportBreakdown after
        /// its context rules.
        /// </summary>
        private static Dictionary<AvailableLightCustomReportNonDateKey, AvailableReportBreakdown> _reportNonDateKeyToBreakdown;

        /// <summary>
        /// Chart dimension to report key. On top of the mirrored pairs it carries six one-way
        /// aliases (Level and five hop dimensions) that the reverse table does not hold.
        /// </summary>
        private static Dictionary<AvailableChartDimension, AvailableLightCustomReportNonDateKey> _chartDimensionToNonDateKey;
        /// <summary>
        /// Report key to chart dimension, mirrored pairs only. ToChartDimension reads it after its
        /// Dns and trace-route rules, with Time as the fallback.
        /// </summary>
        private static Dictionary<AvailableLightCustomReportNonDateKey, AvailableChartDimension> _reportNonDateKeyTochartDimension;

        /// <summary>
        /// Chart breakdown to chart dimension, one-way only. It is read by
        /// ToChartDimension(AvailableChartBreakdown), which returns null for a breakdown not
        /// listed.
        /// </summary>
        private static Dictionary<AvailableChartBreakdown, AvailableChartDimension> _chartBreakdownToDimension;

        /// <summary>
        /// Glimpse breakdown to Glimpse dimension, one-way, read only by the nullable
        /// ToChartDimension overload for Glimpse breakdowns.
        /// </summary>
        private static Dictionary<AvailableGlimpseBreakdown, AvailableGlimpseDimension> _glimpseBreakdownToDimension;
        /// <summary>
        /// Glimpse breakdown to report key, mirrored. Request, Screen and Page all map to PageUrl
        /// here, so the reverse table keeps only the last of them written for that key.
        /// </summary>
        private static Dictionary<AvailableGlimpseBreakdown, AvailableLightCustomReportNonDateKey> _glimpseBreakdownToReportNonDateKey;
        /// <summary>
        /// Report key to Glimpse breakdown, the reverse half of the table above. Where several
        /// breakdowns share a key, it keeps the last one written.
        /// </summary>
        private static Dictionary<AvailableLightCustomReportNonDateKey, AvailableGlimpseBreakdown> _reportNonDateKeyToGlimpseBreakdown;

        /// <summary>
        /// Chart breakdown to report key. Besides the mirrored pairs, it receives one-way aliases
        /// for Level and the hop breakdowns, which come back through ToChartBreakdown's test-type
        /// rules rather than through the reverse table.
        /// </summary>
        private static Dictionary<AvailableChartBreakdown, AvailableLightCustomReportNonDateKey> _chartBreakdownToReportNonDateKey;
        /// <summary>
        /// Report key to chart breakdown, mirrored pairs only, with None as the fallback in
        /// ToChartBreakdown.
        /// </summary>
        private static Dictionary<AvailableLightCustomReportNonDateKey, AvailableChartBreakdown> _reportNonDateKeyTochartBreakdown;

        /// <summary>
        /// Alert subtype id, held as a plain int, to report metric. The keys are sparse and two
        /// pairs of ids share a metric, so this table cannot be inverted and has no reverse.
        /// </summary>
        private static Dictionary<int, AvailablePartitionTestReportMetricType> _alertSubTypeToBackendMetricType;

        /// <summary>
        /// Glimpse report type and partition report type, filled as six mirrored pairs. Each
        /// direction has its own fallback member in the Convert methods.
        /// </summary>
        private static Dictionary<AvailableGlimpseReportType, AvailablePartitionTestReportType> _glimpseReportTypeToPartionReportType;
        private static Dictionary<AvailablePartitionTestReportType, AvailableGlimpseReportType> _partionReportTypeToGlimpseReportType;

        /// <summary>
        /// Creates every dictionary and both Apdex lists before calling any Build method, because
        /// each Build method writes straight into the fields and would throw NullReferenceException
        /// on a field still null. Among the Build calls, only BuildChartMetricMapping depends on
        /// anything else (ApdexMetrics and MirrorApdexMetric); the rest fill separate tables, so
        /// their order does not matter. An exception thrown here surfaces as
        /// TypeInitializationException and leaves the whole class unusable.
        /// </summary>
        static EnumConversion()
        {
            // Assigned here because a static readonly field can only be set in the static
            // constructor or in its initializer. The Build method returns a finished dictionary
            // instead of filling one in place.
            _unavailableRequestHeaderTypes = BuildUnavailableRequestHeaderTypesMapping();
            _displayToTestFrequency = new Dictionary<AvailableDisplayTestFrequency, AvailableTestFrequency>();
            _testFrequencyToDisplay = new Dictionary<AvailableTestFrequency, AvailableDisplayTestFrequency>();
            _instantToMonitorType = new Dictionary<AvailableInstantMonitorType, AvailableMonitorType>();
            _monitorToInstantType = new Dictionary<AvailableMonitorType, AvailableInstantMonitorType>();
            _displayToSearchTestType = new Dictionary<AvailableDisplayTestType, TestModuleTypeSearchValue>();

            // The five Apdex report data types, listed as Apdex followed by the frustrated,
            // not-frustrated, satisfied and tolerating percentiles. The chart list below holds the
            // matching chart metrics in a different order (index 1 there is SatisfiedPercent), so
            // the two lists do not pair by index.
            PartitionApdexMetrics = new List<AvailablePartitionTestReportMetricDataType> {
                AvailablePartitionTestReportMetricDataType.Apdex,
                AvailablePartitionTestReportMetricDataType.ApdexPercentileFrustrated,
                AvailablePartitionTestReportMetricDataType.ApdexPercentileNotFrustrated,
                AvailablePartitionTestReportMetricDataType.ApdexPercentileSatisfied,
                AvailablePartitionTestReportMetricDataType.ApdexPercentileTolerating
            };
            // Must be set before BuildChartMetricMapping runs at the end of this constructor,
            // because that method's foreach reads it. Assigning it after the Build calls would
            // make that foreach throw on a null list.
            ApdexMetrics = new List<AvailableChartSyntheticMetricType> {
                AvailableChartSyntheticMetricType.Apdex,
                AvailableChartSyntheticMetricType.SatisfiedPercent,
                AvailableChartSyntheticMetricType.ToleratingPercent,
                AvailableChartSyntheticMetricType.FrustratedPercent,
                AvailableChartSyntheticMetricType.NotFrustratedPercent
            };
            _backendToChartRuMetric = new Dictionary<AvailablePartitionTestReportMetricType, AvailableChartRealMetricType>();
            _backendToChartSnMetric = new Dictionary<AvailablePartitionTestReportMetricType, AvailableChartSyntheticMetricType>();
            _chartSnToBackendMetric = new Dictionary<AvailableChartSyntheticMetricType, AvailablePartitionTestReportMetricType>();
            _chartRuToBackendMetric = new Dictionary<AvailableChartRealMetricType, AvailablePartitionTestReportMetricType>();
            _chartRuMetricToReportDataType = new Dictionary<AvailableChartRealMetricType, AvailablePartitionTestReportMetricDataType>();
            _chartSnMetricToReportDataType = new Dictionary<AvailableChartSyntheticMetricType, AvailablePartitionTestReportMetricDataType>();
            _reportBreakdownToNonDateKey = new Dictionary<AvailableReportBreakdown, AvailableLightCustomReportNonDateKey>();
            _reportNonDateKeyToBreakdown = new Dictionary<AvailableLightCustomReportNonDateKey, AvailableReportBreakdown>();
            _chartDimensionToNonDateKey = new Dictionary<AvailableChartDimension, AvailableLightCustomReportNonDateKey>();
            _reportNonDateKeyTochartDimension = new Dictionary<AvailableLightCustomReportNonDateKey, AvailableChartDimension>();
            _chartBreakdownToDimension = new Dictionary<AvailableChartBreakdown, AvailableChartDimension>();
            _glimpseBreakdownToDimension = new Dictionary<AvailableGlimpseBreakdown, AvailableGlimpseDimension>();
            _glimpseBreakdownToReportNonDateKey = new Dictionary<AvailableGlimpseBreakdown, AvailableLightCustomReportNonDateKey>();
            _reportNonDateKeyToGlimpseBreakdown = new Dictionary<AvailableLightCustomReportNonDateKey, AvailableGlimpseBreakdown>();
            _chartBreakdownToReportNonDateKey = new Dictionary<AvailableChartBreakdown, AvailableLightCustomReportNonDateKey>();
            _reportNonDateKeyTochartBreakdown = new Dictionary<AvailableLightCustomReportNonDateKey, AvailableChartBreakdown>();
            _alertSubTypeToBackendMetricType = new Dictionary<int, AvailablePartitionTestReportMetricType>();
            _glimpseReportTypeToPartionReportType = new Dictionary<AvailableGlimpseReportType, AvailablePartitionTestReportType>();
            _partionReportTypeToGlimpseReportType = new Dictionary<AvailablePartitionTestReportType, AvailableGlimpseReportType>();
            // Created last among the dictionaries, but still before any Build call, which is all
            // that BuildTestTypeToMonitorTypeGroupMapping needs.
            _testTypeToMonitorTypeGroup = new Dictionary<AvailableDisplayTestType, AvailableMonitorTypeGroup>();

            BuildTestTypeToMonitorTypeGroupMapping();
            BuildTestToDisplayFrequecyMapping();
            BuildInstantToMonitorTypeMapping();
            BuildDisplayToSearchTestTypeMapping();
            // Reads ApdexMetrics and MirrorApdexMetric, and both are ready at this point.
            BuildChartMetricMapping();
            BuildChartMetricToReportDataTypeMapping();
            BuildReportBreakdownToNonDateKeyMapping();
            BuildChartDimensionToNonDateKeyMapping();
            BuildChartBreakdownToDimensionMapping();
            BuildChartBreakdownToReportNonDateKeyMapping();
            BuildAlertSubTypeToBackendMetricMapping();
            BuildGlimpseBreakdownToDimensionMapping();
            BuildGlimpseBreakdownToReportNonDateKeyMapping();
            BuildGlimpseReportTypeToPartitionReportTypeMapping();
        }

        /// <summary>
        /// Writes one pair in both directions: toFirst gets secondType → firstType, and toSecond
        /// gets firstType → secondType. It uses the indexer, so a repeated key overwrites quietly
        /// instead of throwing; when two first values share a second value, the reverse table keeps
        /// whichever call came last. Example: Mirror(Request, PageUrl, …), then Mirror(Screen,
        /// PageUrl, …), then Mirror(Page, PageUrl, …) leaves PageUrl → Page in the reverse table.
        /// </summary>
        private static void Mirror<T, R>(T firstType, R secondType, Dictionary<R, T> toFirst, Dictionary<T, R> toSecond)
        {
            toFirst[secondType] = firstType;
            toSecond[firstType] = secondType;
        }

        /// <summary>
        /// Looks the value up and throws NotSupportedException, with no message, when the key is
        /// absent. It is used where a missing mapping must stop the caller rather than yield a
        /// default. The struct constraints limit it to value-type keys and results, such as these
        /// enums and int.
        /// </summary>
        private static T StrictRetrieveValue<T, R>(Dictionary<R, T> lookup, R value)
            where T : struct
            where R : struct
        {
            // ContainsKey followed by the indexer looks the key up twice. The indexer cannot throw
            // KeyNotFoundException here because the key was just found.
            return lookup.ContainsKey(value) ? lookup[value] : throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the mapped value wrapped in a nullable, or null when the key is absent. This
        /// lets callers tell a missing mapping apart from every real enum member, including None.
        /// </summary>
        private static T? RetrieveValue<T, R>(Dictionary<R, T> lookup, R value)
            where T : struct
            where R : struct
        {
            // The cast to T? gives both branches of the conditional a common type, so null can be
            // returned from a lookup whose values are structs.
            return lookup.ContainsKey(value) ? lookup[value] : (T?)null;
        }

        /// <summary>
        /// Returns the mapped value, or the caller's defaultValue when the key is absent. The
        /// default is usually a real member such as None, Counter or Time, so a caller cannot tell
        /// a miss apart from a genuine mapping to that same member.
        /// </summary>
        private static T RetrieveValue<T, R>(Dictionary<R, T> lookup, R value, T defaultValue)
            where T : struct
            where R : struct
        {
            return lookup.ContainsKey(value) ? lookup[value] : defaultValue;
        }

        /// <summary>
        /// Exposes the readonly table itself as IDictionary, not a copy. Readonly only stops the
        /// field being reassigned, so a caller can still add, remove or edit entries and the shared
        /// sets inside them.
        /// </summary>
        public static IDictionary<AvailableDisplayMonitorType, HashSet<AvailableRequestHeaderType>> UnavailableRequestHeaderTypes
        {
            get { return _unavailableRequestHeaderTypes; }
        }

        /// <summary>
        /// Fills the group table that ToMonitorTypeGroup reads strictly. A display test type
        /// missing from these assignments makes that method throw NotSupportedException, so each
        /// test type it is called with needs an entry here.
        /// </summary>
        private static void BuildTestTypeToMonitorTypeGroupMapping()
        {
            // map test to monitor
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
            // Bulk shares the Web group, just as HtmlCode above shares the Transaction group, so
            // the group alone cannot tell these test types apart.
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.Bulk] = AvailableMonitorTypeGroup.Web;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.Ssl] = AvailableMonitorTypeGroup.Ssl;
            _testTypeToMonitorTypeGroup[AvailableDisplayTestType.Wifi] = AvailableMonitorTypeGroup.Wifi;
        }

        /// <summary>
        /// Builds the table of banned request headers per monitor type, once. The sets are shared:
        /// ChromeBrowser and Mobile hold the same set instance, and Emulated, Object, Playback and
        /// MobilePlayback all hold the unavailableForApi instance, so editing one entry's set
        /// changes the others. Monitor types not listed have no entry, and
        /// MonitorToBannedRequestHeaders returns null for them.
        /// </summary>
        private static Dictionary<AvailableDisplayMonitorType, HashSet<AvailableRequestHeaderType>> BuildUnavailableRequestHeaderTypesMapping()
        {
            HashSet<AvailableRequestHeaderType> unavailableForIE =
                new HashSet<AvailableRequestHeaderType>() { AvailableRequestHeaderType.Connection };

            // This set is reused for both ChromeBrowser and Mobile below, so those two monitor
            // types always report the same banned headers.
            HashSet<AvailableRequestHeaderType> unavailableForChrome =
                new HashSet<AvailableRequestHeaderType>() { AvailableRequestHeaderType.DnsResolverOverride, AvailableRequestHeaderType.RequestDelay };

            HashSet<AvailableRequestHeaderType> unavailableForApi =
                new HashSet<AvailableRequestHeaderType>() { AvailableRequestHeaderType.Connection, AvailableRequestHeaderType.DnsResolverOverride };

            // The Api and WebSocket sets contain the same four headers but are separate instances,
            // so a change to one does not reach the other.
            HashSet<AvailableRequestHeaderType> unavailableForEmulatedPlusApi =
                new HashSet<AvailableRequestHeaderType>() { AvailableRequestHeaderType.Connection, AvailableRequestHeaderType.DnsResolverOverride, AvailableRequestHeaderType.RequestBlock, AvailableRequestHeaderType.RequestOverride };
            HashSet<AvailableRequestHeaderType> unavailableForEmulatedPlusWebSocket =
                new HashSet<AvailableRequestHeaderType>() { AvailableRequestHeaderType.Connection, AvailableRequestHeaderType.DnsResolverOverride, AvailableRequestHeaderType.RequestBlock, AvailableRequestHeaderType.RequestOverride };

            // Built with the collection initializer, which calls Add, so a duplicate monitor type
            // here would throw ArgumentException inside the static constructor rather than
            // overwrite the earlier entry.
            return new Dictionary<AvailableDisplayMonitorType, HashSet<AvailableRequestHeaderType>>()
            {
                { AvailableDisplayMonitorType.IEBrowser, unavailableForIE },
                { AvailableDisplayMonitorType.ChromeBrowser, unavailableForChrome },
                { AvailableDisplayMonitorType.Mobile, unavailableForChrome },

                // ApiEmulated
                { AvailableDisplayMonitorType.Emulated, unavailableForApi },
                { AvailableDisplayMonitorType.Object, unavailableForApi },
                { AvailableDisplayMonitorType.Playback, unavailableForApi },
                { AvailableDisplayMonitorType.MobilePlayback, unavailableForApi },

                // ApiEmulatedPlus
                { AvailableDisplayMonitorType.Api, unavailableForEmulatedPlusApi },
                { AvailableDisplayMonitorType.WebSocket, unavailableForEmulatedPlusWebSocket }
            };
        }

        /// <summary>
        /// Maps a possibly null display test type to its monitor group. Null yields Synthetic; a
        /// value goes through the strict table, so an unlisted type throws NotSupportedException.
        /// When strict is false, Web, Transaction, Api and WebSocket also get the Real flag OR'd
        /// in. Example: (Web, false) gives Web | Real, (Web, true) gives Web, and (Dns, false)
        /// gives Dns, because Dns is not among the four.
        /// </summary>
        public static AvailableMonitorTypeGroup ToMonitorTypeGroup(AvailableDisplayTestType? testType, bool strict)
        {
            // Used only when testType is null; a present value always replaces it with the table
            // result.
            var monitorTypeGroup = AvailableMonitorTypeGroup.Synthetic;

            if (testType.HasValue)
            {
                monitorTypeGroup = StrictRetrieveValue(_testTypeToMonitorTypeGroup, testType.Value);

                // if the coordinate system is not strict (Report page), include the Real element for the following
                // test type groups

                if (!strict && (testType == AvailableDisplayTestType.Web || testType == AvailableDisplayTestType.Transaction
                    || testType == AvailableDisplayTestType.Api || testType == AvailableDisplayTestType.WebSocket))
                {
                    // Bitwise OR keeps the looked-up group and adds Real, so the result is a
                    // combined value. Comparing it by equality with Web or Transaction alone no
                    // longer matches.
                    monitorTypeGroup |= AvailableMonitorTypeGroup.Real;
                }
            }

            return monitorTypeGroup;
        }

        /// <summary>
        /// Returns the stored set for the monitor type, or null when there is none, so callers must
        /// null-check. The set returned is the shared instance held by the table, not a copy.
        /// </summary>
        public static HashSet<AvailableRequestHeaderType> MonitorToBannedRequestHeaders(AvailableDisplayMonitorType monitorType)
        {
            return !_unavailableRequestHeaderTypes.ContainsKey(monitorType) ? null : _unavailableRequestHeaderTypes[monitorType];
        }

        /// <summary>
        /// Fills both frequency tables in one pass. Each Mirror call pairs a display member with
        /// the stored member of the same name.
        /// </summary>
        private static void BuildTestToDisplayFrequecyMapping()
        {
            // map test to display
            Mirror(AvailableDisplayTestFrequency.Minutes1, AvailableTestFrequency.Minutes1, _testFrequencyToDisplay, _displayToTestFrequency);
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
        /// Unlisted display frequencies, including the display None, come back as
        /// AvailableTestFrequency.None rather than throwing.
        /// </summary>
        public static AvailableTestFrequency ToTestFrequency(AvailableDisplayTestFrequency frequency)
        {
            return RetrieveValue(_displayToTestFrequency, frequency, AvailableTestFrequency.None);
        }

        /// <summary>
        /// Inverse of ToTestFrequency. Any stored frequency outside the fifteen pairs returns the
        /// display None.
        /// </summary>
        public static AvailableDisplayTestFrequency ToTestDisplayFrequency(AvailableTestFrequency frequency)
        {
            return RetrieveValue(_testFrequencyToDisplay, frequency, AvailableDisplayTestFrequency.None);
        }

        /// <summary>
        /// Converts by numeric value rather than by name. If the input's value, read as an int, is
        /// a defined AvailableMonitorType member, the result is the member with that value, built
        /// from the value cast to byte; otherwise the result is null. No table is involved, so the
        /// pairing depends only on the members' numeric values.
        /// </summary>
        public static AvailableMonitorType? ToMonitorType(AvailableDisplayMonitorType displayMonitor)
        {
            return Enum.IsDefined(typeof(AvailableMonitorType), (int)displayMonitor)
                            ? (AvailableMonitorType?)Enum.ToObject(typeof(AvailableMonitorType), (byte)displayMonitor)
                            : null;
        }

        /// <summary>
        /// The same numeric-value conversion from the stored monitor type to the display type. It
        /// returns null when that value has no display member.
        /// </summary>
        public static AvailableDisplayMonitorType? ToMonitorType(AvailableMonitorType displayMonitor)
        {
            return Enum.IsDefined(typeof(AvailableDisplayMonitorType), (int)displayMonitor)
                            ? (AvailableDisplayMonitorType?)Enum.ToObject(typeof(AvailableDisplayMonitorType), (byte)displayMonitor)
                            : null;
        }

        /// <summary>
        /// Hard-coded switch from display monitor type to instant type, with no table behind it. A
        /// display type without a case, such as Api, WebSocket or DnsTrace, falls out of the switch
        /// and yields null.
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
            }

            return null;
        }

        /// <summary>
        /// Picks the feature member paired with each synthetic network type. Any other network
        /// type, including ones added to the enum later, maps to AvailableFeatures.None.
        /// </summary>
        public static AvailableFeatures ToNetworkTypeFeature(AvailableSyntheticNetworkType networkType)
        {
            switch (networkType)
            {
                case AvailableSyntheticNetworkType.Backbone: return AvailableFeatures.BackboneEnabled;
                case AvailableSyntheticNetworkType.LastMile: return AvailableFeatures.LastMileEnabled;
                case AvailableSyntheticNetworkType.Wireless: return AvailableFeatures.WirelessEnabled;
                case AvailableSyntheticNetworkType.Private: return AvailableFeatures.PrivateNodeEnabled;
                case AvailableSyntheticNetworkType.Enterprise: return AvailableFeatures.EnterpriseEnabled;
                case AvailableSyntheticNetworkType.PublicCloud: return AvailableFeatures.PublicCloudEnabled;
                default: return AvailableFeatures.None;
            }
        }

        /// <summary>
        /// Pairs each instant test type with a stored monitor type. Names differ in places, for
        /// example Playback ↔ SyntheticNodeEmulatedPlus and TraceRouteIcmp ↔
        /// SyntheticNodeTraceRoute, so these pairs cannot be derived from member names.
        /// </summary>
        private static void BuildInstantToMonitorTypeMapping()
        {
            // map instant to monitor
            Mirror(AvailableInstantMonitorType.DnsTrace, AvailableMonitorType.SyntheticNodeDnsTrace, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.TraceRouteIcmp, AvailableMonitorType.SyntheticNodeTraceRoute, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.TraceRouteUdp, AvailableMonitorType.SyntheticNodeTraceRouteUdp, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.TraceRouteTcp, AvailableMonitorType.SyntheticNodeTraceRouteTcp, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.PingIcmp, AvailableMonitorType.SyntheticNodePing, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.PingUdp, AvailableMonitorType.SyntheticNodePingUdp, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.PingTcp, AvailableMonitorType.SyntheticNodePingTcp, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Object, AvailableMonitorType.SyntheticNodeSingleObject, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Emulated, AvailableMonitorType.SyntheticNodeEmulated, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Ftp, AvailableMonitorType.SyntheticNodeFtp, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Tcp, AvailableMonitorType.SyntheticNodePortTcp, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.TcpUdp, AvailableMonitorType.SyntheticNodePortUdp, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.DnsDirect, AvailableMonitorType.SyntheticNodeDnsDirect, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.DnsExperience, AvailableMonitorType.SyntheticNodeDnsExperience, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.ChromeBrowser, AvailableMonitorType.SyntheticNodeBrowserChrome, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Mobile, AvailableMonitorType.SyntheticNodeBrowserMobile, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Playback, AvailableMonitorType.SyntheticNodeEmulatedPlus, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.MobilePlayback, AvailableMonitorType.SyntheticNodeEmulatedPlusMobile, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Smtp, AvailableMonitorType.SyntheticNodeSmtp, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Api, AvailableMonitorType.SyntheticNodeEmulatedApi, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Streaming, AvailableMonitorType.SyntheticNodeStreaming, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Ssh, AvailableMonitorType.SyntheticNodeSsh, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.WebSocket, AvailableMonitorType.SyntheticNodeWebSocket, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Ntp, AvailableMonitorType.SyntheticNodeNtp, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Imap, AvailableMonitorType.SyntheticNodeImap, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Mqtt, AvailableMonitorType.SyntheticNodeMqtt, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Ssl, AvailableMonitorType.SyntheticNodeSsl, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.ShellScript, AvailableMonitorType.SyntheticNodeShellScript, _monitorToInstantType, _instantToMonitorType);
        }

        /// <summary>
        /// An unlisted instant type falls back to the generic SyntheticNode monitor type.
        /// </summary>
        public static AvailableMonitorType ToMonitorType(AvailableInstantMonitorType instantTestType)
        {
            return RetrieveValue(_instantToMonitorType, instantTestType, AvailableMonitorType.SyntheticNode);
        }

        /// <summary>
        /// Falls back to IEBrowser, which has no pair in the instant table. Trace:
        /// ToMonitorType(IEBrowser) returns SyntheticNode, and ToInstantTestType(SyntheticNode)
        /// returns IEBrowser again, so that member round-trips only through the two defaults.
        /// </summary>
        public static AvailableInstantMonitorType ToInstantTestType(AvailableMonitorType monitorType)
        {
            return RetrieveValue(_monitorToInstantType, monitorType, AvailableInstantMonitorType.IEBrowser);
        }

        /// <summary>
        /// Collapses display test types into four stored test kinds. HtmlCode becomes HtmlContent;
        /// Transaction, Api and WebSocket become Transactional; Bulk becomes BulkUrl; everything
        /// else, such as Dns or Ping, becomes SingleUrl.
        /// </summary>
        public static AvailableTestType ToTestType(AvailableDisplayTestType testType)
        {
            switch (testType)
            {
                case AvailableDisplayTestType.HtmlCode:
                    return AvailableTestType.HtmlContent;
                case AvailableDisplayTestType.Transaction:
                case AvailableDisplayTestType.Api:
                case AvailableDisplayTestType.WebSocket:
                    return AvailableTestType.Transactional;
                case AvailableDisplayTestType.Bulk:
                    return AvailableTestType.BulkUrl;
                default:
                    return AvailableTestType.SingleUrl;
            }
        }

        /// <summary>
        /// The same mapping for the instant display enum, which has no Bulk case. Every instant
        /// type other than HtmlCode and the three transactional ones becomes SingleUrl.
        /// </summary>
        public static AvailableTestType ToTestType(AvailableDisplayInstantTestType testType)
        {
            switch (testType)
            {
                case AvailableDisplayInstantTestType.HtmlCode:
                    return AvailableTestType.HtmlContent;
                case AvailableDisplayInstantTestType.Transaction:
                case AvailableDisplayInstantTestType.Api:
                case AvailableDisplayInstantTestType.WebSocket:
                    return AvailableTestType.Transactional;
                default:
                    return AvailableTestType.SingleUrl;
            }
        }

        /// <summary>
        /// Derives a display test type only for trace-route and ping monitor types. The three DNS
        /// monitor types, and every other monitor type, throw NotImplementedException, so only
        /// those six values convert.
        /// </summary>
        public static AvailableDisplayTestType ToDisplayTestType(AvailableDisplayMonitorType monitorType)
        {
            switch (monitorType)
            {
                case AvailableDisplayMonitorType.TraceRouteIcmp:
                case AvailableDisplayMonitorType.TraceRouteUdp:
                case AvailableDisplayMonitorType.TraceRouteTcp:
                    return AvailableDisplayTestType.TraceRoute;

                case AvailableDisplayMonitorType.DnsTrace:
                case AvailableDisplayMonitorType.DnsExperience:
                case AvailableDisplayMonitorType.DnsDirect:
                    throw new NotImplementedException();
                case AvailableDisplayMonitorType.PingIcmp:
                case AvailableDisplayMonitorType.PingTcp:
                case AvailableDisplayMonitorType.PingUdp:
                    return AvailableDisplayTestType.Ping;
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// One-way table from display test type to search value. Web and Wifi have no entry, so
        /// ToTestSearchType resolves them to its Webpage fallback.
        /// </summary>
        private static void BuildDisplayToSearchTestTypeMapping()
        {
            _displayToSearchTestType[AvailableDisplayTestType.Transaction] = TestModuleTypeSearchValue.Transaction;
            _displayToSearchTestType[AvailableDisplayTestType.HtmlCode] = TestModuleTypeSearchValue.HtmlCode;
            _displayToSearchTestType[AvailableDisplayTestType.Ftp] = TestModuleTypeSearchValue.Ftp;
            _displayToSearchTestType[AvailableDisplayTestType.Tcp] = TestModuleTypeSearchValue.Tcp;
            _displayToSearchTestType[AvailableDisplayTestType.Smtp] = TestModuleTypeSearchValue.Smtp;
            _displayToSearchTestType[AvailableDisplayTestType.Dns] = TestModuleTypeSearchValue.Dns;
            _displayToSearchTestType[AvailableDisplayTestType.Ping] = TestModuleTypeSearchValue.Ping;
            _displayToSearchTestType[AvailableDisplayTestType.Api] = TestModuleTypeSearchValue.Api;
            _displayToSearchTestType[AvailableDisplayTestType.Streaming] = TestModuleTypeSearchValue.Streaming;
            _displayToSearchTestType[AvailableDisplayTestType.Ssh] = TestModuleTypeSearchValue.Ssh;
            _displayToSearchTestType[AvailableDisplayTestType.TraceRoute] = TestModuleTypeSearchValue.TraceRoute;
            _displayToSearchTestType[AvailableDisplayTestType.WebSocket] = TestModuleTypeSearchValue.WebSocket;
            _displayToSearchTestType[AvailableDisplayTestType.Ntp] = TestModuleTypeSearchValue.Ntp;
            _displayToSearchTestType[AvailableDisplayTestType.Imap] = TestModuleTypeSearchValue.Imap;
            _displayToSearchTestType[AvailableDisplayTestType.Mqtt] = TestModuleTypeSearchValue.Mqtt;
            _displayToSearchTestType[AvailableDisplayTestType.Bulk] = TestModuleTypeSearchValue.Bulk;
            _displayToSearchTestType[AvailableDisplayTestType.Ssl] = TestModuleTypeSearchValue.Ssl;
        }

        /// <summary>
        /// Example: Web is not in the table and returns Webpage, while Bulk returns Bulk.
        /// </summary>
        public static TestModuleTypeSearchValue ToTestSearchType(AvailableDisplayTestType testType)
        {
            return RetrieveValue(_displayToSearchTestType, testType, TestModuleTypeSearchValue.Webpage);
        }

        /// <summary>
        /// The report metric that carries Apdex values. Every Apdex chart metric is stored against
        /// it, and ToChartSyntheticMetric checks for it so it can split those metrics back out by
        /// data type.
        /// </summary>
        public static AvailablePartitionTestReportMetricType MirrorApdexMetric
        {
            get { return AvailablePartitionTestReportMetricType.TestTime; }
        }

        /// <summary>
        /// Fills the four chart/report metric tables. Mirror pairs give both directions, and the
        /// direct assignments after them add chart-to-report aliases only. Because each
        /// report-to-chart table keeps one chart metric per report metric, several chart metrics
        /// can read the same report metric, but converting back returns only one of them.
        /// </summary>
        private static void BuildChartMetricMapping()
        {
            // map real types to report
            Mirror(AvailableChartRealMetricType.DnsLookupTime, AvailablePartitionTestReportMetricType.DnsTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.DnsLookupTimeAvg, AvailablePartitionTestReportMetricType.DnsTimeAvg, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.FullConnectTime, AvailablePartitionTestReportMetricType.FullConnectTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.ConnectTime, AvailablePartitionTestReportMetricType.ConnectTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.ConnectTimeAvg, AvailablePartitionTestReportMetricType.ConnectTimeAvg, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.WaitTime, AvailablePartitionTestReportMetricType.WaitTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.WaitTimeAvg, AvailablePartitionTestReportMetricType.WaitTimeAvg, _backendToChartRuMetric, _chartRuToBackendMetric);
            // The chart's LoadTime pairs with the report's ReceiveTime, not with a same-named
            // metric; the synthetic section below uses the same pairing.
            Mirror(AvailableChartRealMetricType.LoadTime, AvailablePartitionTestReportMetricType.ReceiveTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.LoadTimeAvg, AvailablePartitionTestReportMetricType.ReceiveTimeAvg, _backendToChartRuMetric, _chartRuToBackendMetric);
            // total load time page in RUM
            Mirror(AvailableChartRealMetricType.ResponseTime, AvailablePartitionTestReportMetricType.TotalLoadTimePage, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.ResponseTimeAvg, AvailablePartitionTestReportMetricType.TotalLoadTimePageAvg, _backendToChartRuMetric, _chartRuToBackendMetric);
            // rum dom is really a dom load time
            Mirror(AvailableChartRealMetricType.DomLoadedTime, AvailablePartitionTestReportMetricType.DomTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.PageViewsCount, AvailablePartitionTestReportMetricType.PageViews, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.PagesPerVisitCount, AvailablePartitionTestReportMetricType.PagesPerVisit, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.JSErrorsPerPageCount, AvailablePartitionTestReportMetricType.ScriptErrors, _backendToChartRuMetric, _chartRuToBackendMetric);
            // Bounce metrics pair with the report's exit metrics: BounceCount ↔ Exits here, and
            // BounceRate ↔ ExitPct a few lines below.
            Mirror(AvailableChartRealMetricType.BounceCount, AvailablePartitionTestReportMetricType.Exits, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.NetworkErrors, AvailablePartitionTestReportMetricType.ItemErrors, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.SslTime, AvailablePartitionTestReportMetricType.SslTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.SslTimeAvg, AvailablePartitionTestReportMetricType.SslTimeAvg, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.BounceRate, AvailablePartitionTestReportMetricType.ExitPct, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.DocumentCompleteTime, AvailablePartitionTestReportMetricType.DocumentCompleteTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.VisuallyCompleteTime, AvailablePartitionTestReportMetricType.VisuallyCompleteTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.RedirectRequestCount, AvailablePartitionTestReportMetricType.Redirections, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.ContentLoadTime, AvailablePartitionTestReportMetricType.ContentLoadTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.DomInteractiveTime, AvailablePartitionTestReportMetricType.DomInteractiveTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.ExitToEntryTime, AvailablePartitionTestReportMetricType.ExitToEntryTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.ExitToOnLoadTime, AvailablePartitionTestReportMetricType.ExitToLoadTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.RedirectTime, AvailablePartitionTestReportMetricType.RedirectTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.UniqueVisitCount, AvailablePartitionTestReportMetricType.Visits, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.EntryToOnLoadTime, AvailablePartitionTestReportMetricType.EntryToLoadTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.Revenue, AvailablePartitionTestReportMetricType.SalesRevenue, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.ConversionCount, AvailablePartitionTestReportMetricType.Conversions, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.ItemsSoldCount, AvailablePartitionTestReportMetricType.SalesItems, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.ConversionRate, AvailablePartitionTestReportMetricType.ConversionRate, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.WireTime, AvailablePartitionTestReportMetricType.WireTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.CrashCount, AvailablePartitionTestReportMetricType.Crashes, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.MemoryWarningCount, AvailablePartitionTestReportMetricType.MemoryWarnings, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.BounceRatePerAverageDocumentCompleteTime,
                AvailablePartitionTestReportMetricType.BounceRatePerAvgDocumentCompleteTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.ConversionRatePerAverageDocumentCompleteTime,
                AvailablePartitionTestReportMetricType.ConversionRatePerAvgDocumentCompleteTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.RevenueRatePerAverageDocumentCompleteTime,
                AvailablePartitionTestReportMetricType.RevenueRatePerAvgDocumentCompleteTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.PageViewRatePerAverageDocumentCompleteTime,
                AvailablePartitionTestReportMetricType.PageViewRatePerAvgDocumentCompleteTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.SublevelRequestCount, AvailablePartitionTestReportMetricType.Items, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.TotalAjaxTime, AvailablePartitionTestReportMetricType.TotalAjaxTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.WaterfallsCount, AvailablePartitionTestReportMetricType.Waterfalls, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.TimeToFirstByteTimePage, AvailablePartitionTestReportMetricType.TimeToFirstByteTimePage, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.FirstPaint, AvailablePartitionTestReportMetricType.FirstPaintTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.FirstContentfulPaint, AvailablePartitionTestReportMetricType.FirstContentfulPaintTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.FirstInputDelay, AvailablePartitionTestReportMetricType.FirstInputDelayTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.TimeToInteractive, AvailablePartitionTestReportMetricType.TimeToInteractive, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.AverageFramesPerSecond, AvailablePartitionTestReportMetricType.AverageFramesPerSecond, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.TimeonPage, AvailablePartitionTestReportMetricType.TimeOnPage, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.EngagementTime, AvailablePartitionTestReportMetricType.EngagementTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.FirstEngagement, AvailablePartitionTestReportMetricType.FirstEngagementTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.PageAborts, AvailablePartitionTestReportMetricType.PageAborts, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.FullyLoadedMark, AvailablePartitionTestReportMetricType.FullyLoadedTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.FullyVisibleMark, AvailablePartitionTestReportMetricType.FullyVisibleTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.AboveTheFoldMark, AvailablePartitionTestReportMetricType.AboveTheFoldTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.TimeToUserActionMark, AvailablePartitionTestReportMetricType.TimeToUserAction, _backendToChartRuMetric, _chartRuToBackendMetric);

            // One-way aliases onto report metrics already mirrored above, so the reverse side
            // stays as it was. ToReportMetric(TimeToFirstByte) gives WaitTime, but
            // ToChartRealMetric(WaitTime) gives WaitTime, not TimeToFirstByte. Writing these
            // through Mirror would overwrite the earlier reverse entries.
            _chartRuToBackendMetric[AvailableChartRealMetricType.TimeToFirstByte] = AvailablePartitionTestReportMetricType.WaitTime;
            _chartRuToBackendMetric[AvailableChartRealMetricType.ProcessTime] = AvailablePartitionTestReportMetricType.DomTime;
            _chartRuToBackendMetric[AvailableChartRealMetricType.ScreenViewsCount] = AvailablePartitionTestReportMetricType.PageViews;
            _chartRuToBackendMetric[AvailableChartRealMetricType.ScreenPerVisitCount] = AvailablePartitionTestReportMetricType.PagesPerVisit;
            // RequestCount and ScreenViewsCount both read PageViews. Converting PageViews back
            // still yields PageViewsCount from the mirrored pair.
            _chartRuToBackendMetric[AvailableChartRealMetricType.RequestCount] = AvailablePartitionTestReportMetricType.PageViews;

            // map synthetic types to report
            Mirror(AvailableChartSyntheticMetricType.DnsLookupTime, AvailablePartitionTestReportMetricType.DnsTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ConnectTime, AvailablePartitionTestReportMetricType.ConnectTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SslTime, AvailablePartitionTestReportMetricType.SslTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SendTime, AvailablePartitionTestReportMetricType.SendTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.WaitTime, AvailablePartitionTestReportMetricType.WaitTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            // The synthetic TimeToFirstByte pairs with TimeToFirstByteTimePage, while the real
            // chart's TimeToFirstByte above is an alias of WaitTime. The same chart name therefore
            // reads different report metrics in the two families.
            Mirror(AvailableChartSyntheticMetricType.TimeToFirstByte, AvailablePartitionTestReportMetricType.TimeToFirstByteTimePage, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.LoadTime, AvailablePartitionTestReportMetricType.ReceiveTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.PrimaryUrlResponseTime, AvailablePartitionTestReportMetricType.TotalLoadTimePage, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ServerResponseTime, AvailablePartitionTestReportMetricType.ServerResponseTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.DomLoadTime, AvailablePartitionTestReportMetricType.DomTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ContentLoadTime, AvailablePartitionTestReportMetricType.PageLoadTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.PingPacketLossPercent, AvailablePartitionTestReportMetricType.PingPacketLossPct, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.RoundtripTime, AvailablePartitionTestReportMetricType.PingRoundTripTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.TestResponseTime, AvailablePartitionTestReportMetricType.TotalPageLoadTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            // Names cross over here: the chart's FileSize pairs with the report's
            // ResponseContentSize, and the chart's DownloadedBytes on the next line pairs with the
            // report's FileSize.
            Mirror(AvailableChartSyntheticMetricType.FileSize, AvailablePartitionTestReportMetricType.ResponseContentSize, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.DownloadedBytes, AvailablePartitionTestReportMetricType.FileSize, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.TotalDownloadedBytes, AvailablePartitionTestReportMetricType.TotalPageFileSize, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.Throughput, AvailablePartitionTestReportMetricType.Throughput, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.WebpageThroughput, AvailablePartitionTestReportMetricType.TotalPageThroughput, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ExternalHostsCount, AvailablePartitionTestReportMetricType.ExternalHosts, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ItemsTotalCount, AvailablePartitionTestReportMetricType.Items, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.AvailabilityPercent, AvailablePartitionTestReportMetricType.AvailabilityPagePct, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ContentAvailabilityPercent, AvailablePartitionTestReportMetricType.AvailabilityContentPct, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.JSErrorsPerPageCount, AvailablePartitionTestReportMetricType.ScriptErrors, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ContentLoadErrorCount, AvailablePartitionTestReportMetricType.ItemErrors, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.TestsWithJSErrorsCount, AvailablePartitionTestReportMetricType.PageViewsWithScriptErrors, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.DnsFailuresCount, AvailablePartitionTestReportMetricType.PageViewsWithPageDnsErrors, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ConnectionFailuresCount, AvailablePartitionTestReportMetricType.PageViewsWithPageConnectionErrors, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SslFailuresCount, AvailablePartitionTestReportMetricType.PageViewsWithPageSslErrors, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ResponseFailuresCount, AvailablePartitionTestReportMetricType.PageViewsWithPageResponseErrors, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ContentFailuresCount, AvailablePartitionTestReportMetricType.PageViewsWithPageContentErrors, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.InvalidTestsCount, AvailablePartitionTestReportMetricType.PageViewsWithObjectContentSystemErrors, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.LoadFailuresCount, AvailablePartitionTestReportMetricType.PageViewsWithPageLoadErrors, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.TimeoutFailuresCount, AvailablePartitionTestReportMetricType.PageViewsWithPageTimeoutErrors, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.TestFailuresCount, AvailablePartitionTestReportMetricType.PageViewsIncomplete, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.DeleteTime, AvailablePartitionTestReportMetricType.FtpDeleteTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.PageSpeedScore, AvailablePartitionTestReportMetricType.PageSpeedScore, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.StepContentAvailabilityPercent,
                AvailablePartitionTestReportMetricType.AvailabilityTransactionStepPct, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.RenderStartTime, AvailablePartitionTestReportMetricType.StartRenderingTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.DocumentCompleteTime, AvailablePartitionTestReportMetricType.DocumentCompleteTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.TimeToTitle, AvailablePartitionTestReportMetricType.TitleTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ConnectionCount, AvailablePartitionTestReportMetricType.Connections, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ZoneCount, AvailablePartitionTestReportMetricType.ContentZones, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.WaitAndReceiveTime, AvailablePartitionTestReportMetricType.WaitReceiveTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.DnsToReceiveInclusiveTime, AvailablePartitionTestReportMetricType.TotalLoadTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.StartToEndTime, AvailablePartitionTestReportMetricType.StartToEndTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.BottleneckTime, AvailablePartitionTestReportMetricType.ImpactTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.BottleneckPercent, AvailablePartitionTestReportMetricType.ImpactTimePct, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.AuthenticationTime, AvailablePartitionTestReportMetricType.AuthenticationTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.HeloTime, AvailablePartitionTestReportMetricType.MailHeloTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.WireTime, AvailablePartitionTestReportMetricType.WireTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ClientTime, AvailablePartitionTestReportMetricType.ClientTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.RedirectTime, AvailablePartitionTestReportMetricType.RedirectTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.HandshakeTime, AvailablePartitionTestReportMetricType.HandshakeTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ExpirationTime, AvailablePartitionTestReportMetricType.ExpirationTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.RedirectRequestCount, AvailablePartitionTestReportMetricType.Redirections, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.OtherRequestCount, AvailablePartitionTestReportMetricType.ContentTypesOther, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ImageRequestCount, AvailablePartitionTestReportMetricType.ContentTypesImage, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ScriptRequestCount, AvailablePartitionTestReportMetricType.ContentTypesScript, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.HtmlRequestCount, AvailablePartitionTestReportMetricType.ContentTypesHtml, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.CssRequestCount, AvailablePartitionTestReportMetricType.ContentTypesCss, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.XmlRequestCount, AvailablePartitionTestReportMetricType.ContentTypesXml, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.FlashRequestCount, AvailablePartitionTestReportMetricType.ContentTypesFlash, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.MediaRequestCount, AvailablePartitionTestReportMetricType.ContentTypesMedia, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.FontRequestCount, AvailablePartitionTestReportMetricType.ContentTypesFont, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ImageBytes, AvailablePartitionTestReportMetricType.ContentTypeBytesImage, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ScriptBytes, AvailablePartitionTestReportMetricType.ContentTypeBytesScript, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.HtmlBytes, AvailablePartitionTestReportMetricType.ContentTypeBytesHtml, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.CssBytes, AvailablePartitionTestReportMetricType.ContentTypeBytesCss, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.XmlBytes, AvailablePartitionTestReportMetricType.ContentTypeBytesXml, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.FlashBytes, AvailablePartitionTestReportMetricType.ContentTypeBytesFlash, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.MediaBytes, AvailablePartitionTestReportMetricType.ContentTypeBytesMedia, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.OtherBytes, AvailablePartitionTestReportMetricType.ContentTypeBytesOther, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.FontBytes, AvailablePartitionTestReportMetricType.ContentTypeBytesFont, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.PlayTime, AvailablePartitionTestReportMetricType.StreamingPlayTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.TotalBufferTime, AvailablePartitionTestReportMetricType.StreamingBufferingTotalTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.BufferCount, AvailablePartitionTestReportMetricType.StreamingBufferingCounter, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.InitialBufferTime, AvailablePartitionTestReportMetricType.StreamingBufferingInitialTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            // RunCount is the synthetic chart's name for the report's PageViews, so
            // ToChartSyntheticMetric(PageViews) returns RunCount.
            Mirror(AvailableChartSyntheticMetricType.RunCount, AvailablePartitionTestReportMetricType.PageViews, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SpeedIndex, AvailablePartitionTestReportMetricType.SpeedIndex, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SendsCount, AvailablePartitionTestReportMetricType.ItemsSend, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ReceivesCount, AvailablePartitionTestReportMetricType.ItemsReceive, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SendDataBytes, AvailablePartitionTestReportMetricType.BytesSend, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ReceiveDataBytes, AvailablePartitionTestReportMetricType.BytesReceive, _backendToChartSnMetric, _chartSnToBackendMetric);
            // The only mirrored entry for the report's TestTime. ToChartSyntheticMetric(TestTime)
            // returns the chart's TestTime unless the data type first picks an Apdex metric.
            Mirror(AvailableChartSyntheticMetricType.TestTime, AvailablePartitionTestReportMetricType.TestTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.PositiveOffsetTime, AvailablePartitionTestReportMetricType.LocalClockOffsetPositiveTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.NegativeOffsetTime, AvailablePartitionTestReportMetricType.LocalClockOffsetNegativeTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.RoundTripDelayTime, AvailablePartitionTestReportMetricType.RoundTripDelayTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.RootDelayTime, AvailablePartitionTestReportMetricType.RootDelayTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.RootDispersionTime, AvailablePartitionTestReportMetricType.RootDispersion, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.DownTimePercent, AvailablePartitionTestReportMetricType.DownTimePct, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SelfBottleneckPercent, AvailablePartitionTestReportMetricType.ImpactTimePctSelf, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ThirdPartyBottleneckPercent,
                AvailablePartitionTestReportMetricType.ImpactTimePctThirdParty, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SelfDownloadedBytes, AvailablePartitionTestReportMetricType.DownloadedBytesSelf, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.LogoutTime, AvailablePartitionTestReportMetricType.LogOutTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SearchTime, AvailablePartitionTestReportMetricType.SearchTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ListTime, AvailablePartitionTestReportMetricType.ListTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ASNs, AvailablePartitionTestReportMetricType.UniqueASNs, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.Cities, AvailablePartitionTestReportMetricType.UniqueCities, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.Countries, AvailablePartitionTestReportMetricType.UniqueCountries, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.Hops, AvailablePartitionTestReportMetricType.Hops, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SLAAdjustedAvailability, AvailablePartitionTestReportMetricType.AdjustedAvailabilityPagePct, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SLAPurgedRuns, AvailablePartitionTestReportMetricType.PageViewsPurged, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.PublishTime, AvailablePartitionTestReportMetricType.PublishTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.PublishSize, AvailablePartitionTestReportMetricType.PublishSize, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SubscribeTime, AvailablePartitionTestReportMetricType.SubscribeTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SubscribeSize, AvailablePartitionTestReportMetricType.SubscribeSize, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ContentTypeTimeImage, AvailablePartitionTestReportMetricType.ContentTypeTimeImage, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ContentTypeTimeScript, AvailablePartitionTestReportMetricType.ContentTypeTimeScript, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ContentTypeTimeHtml, AvailablePartitionTestReportMetricType.ContentTypeTimeHtml, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ContentTypeTimeCss, AvailablePartitionTestReportMetricType.ContentTypeTimeCss, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ContentTypeTimeXml, AvailablePartitionTestReportMetricType.ContentTypeTimeXml, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ContentTypeTimeFlash, AvailablePartitionTestReportMetricType.ContentTypeTimeFlash, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ContentTypeTimeMedia, AvailablePartitionTestReportMetricType.ContentTypeTimeMedia, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ContentTypeTimeOther, AvailablePartitionTestReportMetricType.ContentTypeTimeOther, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ContentTypeTimeFont, AvailablePartitionTestReportMetricType.ContentTypeTimeFont, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.AlertsCritical, AvailablePartitionTestReportMetricType.AlertsCritical, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.AlertsWarning, AvailablePartitionTestReportMetricType.AlertsWarning, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.AlertsImproved, AvailablePartitionTestReportMetricType.AlertsImproved, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ConnectionDuration, AvailablePartitionTestReportMetricType.ConnectionDuration, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.MaxReceiveRate, AvailablePartitionTestReportMetricType.MaxReceiveRate, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.MaxTransmitRate, AvailablePartitionTestReportMetricType.MaxTransmitRate, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SignalQuality, AvailablePartitionTestReportMetricType.SignalQuality, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SignalStrength, AvailablePartitionTestReportMetricType.SignalStrength, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.FirstPaint, AvailablePartitionTestReportMetricType.FirstPaintTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.FirstContentfulPaint, AvailablePartitionTestReportMetricType.FirstContentfulPaintTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.TimeToInteractive, AvailablePartitionTestReportMetricType.TimeToInteractive, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.VisuallyCompleteTime, AvailablePartitionTestReportMetricType.VisuallyCompleteTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.AverageFramesPerSecond, AvailablePartitionTestReportMetricType.AverageFramesPerSecond, _backendToChartSnMetric, _chartSnToBackendMetric);

            // Points every Apdex chart metric at MirrorApdexMetric (TestTime), in the
            // chart-to-report direction only. Mirror would rewrite the reverse entry for TestTime
            // five times and leave it on the last Apdex metric. Instead, ToChartSyntheticMetric
            // resolves the reverse by data type.
            foreach (var metric in ApdexMetrics)
            {
                _chartSnToBackendMetric[metric] = MirrorApdexMetric;
            }

            // Trace-route packet loss shares PingPacketLossPct with ping. The one-way write keeps
            // PingPacketLossPercent as the mirrored reverse, and ToChartSyntheticMetric chooses
            // between the two by data type.
            _chartSnToBackendMetric[AvailableChartSyntheticMetricType.TraceRoutePacketLossPercent] = AvailablePartitionTestReportMetricType.PingPacketLossPct;
        }

        /// <summary>
        /// An unmapped real chart metric gives report metric None instead of throwing.
        /// </summary>
        public static AvailablePartitionTestReportMetricType ToReportMetric(AvailableChartRealMetricType realType)
        {
            return RetrieveValue(_chartRuToBackendMetric, realType, AvailablePartitionTestReportMetricType.None);
        }

        /// <summary>
        /// Uses only the mirrored real pairs. A report metric with no mirrored real pair gives
        /// chart None, and the one-way aliases never come back through here.
        /// </summary>
        public static AvailableChartRealMetricType ToChartRealMetric(AvailablePartitionTestReportMetricType metricType)
        {
            return RetrieveValue(_backendToChartRuMetric, metricType, AvailableChartRealMetricType.None);
        }

        /// <summary>
        /// All five Apdex chart metrics return TestTime here, and TraceRoutePacketLossPercent
        /// returns PingPacketLossPct.
        /// </summary>
        public static AvailablePartitionTestReportMetricType ToReportMetric(AvailableChartSyntheticMetricType syntheticType)
        {
            return RetrieveValue(_chartSnToBackendMetric, syntheticType, AvailablePartitionTestReportMetricType.None);
        }

        /// <summary>
        /// Reverses ToReportMetric for synthetic metrics, using the data type where several chart
        /// metrics share one report metric. For TestTime, an Apdex data type selects the matching
        /// Apdex chart metric, and any other data type drops through to the table. For
        /// PingPacketLossPct, the data type picks ping or trace-route loss. Example: (TestTime,
        /// ApdexPercentileSatisfied) gives SatisfiedPercent, and (TestTime, Average) gives
        /// TestTime.
        /// </summary>
        public static AvailableChartSyntheticMetricType ToChartSyntheticMetric(AvailablePartitionTestReportMetricType metricType, AvailablePartitionTestReportMetricDataType dataType)
        {
            if (metricType == MirrorApdexMetric)
            {
                // Only the five Apdex data types return here. Any other data type leaves the
                // switch and continues to the checks below.
                switch (dataType)
                {
                    case AvailablePartitionTestReportMetricDataType.Apdex:
                        return AvailableChartSyntheticMetricType.Apdex;
                    case AvailablePartitionTestReportMetricDataType.ApdexPercentileSatisfied:
                        return AvailableChartSyntheticMetricType.SatisfiedPercent;
                    case AvailablePartitionTestReportMetricDataType.ApdexPercentileTolerating:
                        return AvailableChartSyntheticMetricType.ToleratingPercent;
                    case AvailablePartitionTestReportMetricDataType.ApdexPercentileFrustrated:
                        return AvailableChartSyntheticMetricType.FrustratedPercent;
                    case AvailablePartitionTestReportMetricDataType.ApdexPercentileNotFrustrated:
                        return AvailableChartSyntheticMetricType.NotFrustratedPercent;
                }
            }

            if (metricType == AvailablePartitionTestReportMetricType.PingPacketLossPct)
            {
                // A data type whose underlying value is zero selects TraceRoutePacketLossPercent;
                // any non-zero data type selects PingPacketLossPercent.
                return dataType != 0 ? AvailableChartSyntheticMetricType.PingPacketLossPercent : AvailableChartSyntheticMetricType.TraceRoutePacketLossPercent;
            }

            // Every other report metric uses the mirrored table, with chart None for a miss.
            return RetrieveValue(_backendToChartSnMetric, metricType, AvailableChartSyntheticMetricType.None);
        }

        /// <summary>
        /// Assigns each chart metric the report data type it uses by default. Real metrics fall
        /// into Average, Total, Counter and RateHistogram groups; synthetic ones into the five
        /// Apdex types, Average and Counter. Some keys here, such as AppearTime, the real
        /// ClientTime and MessageBytes, have a data type but no metric mapping, so they get a
        /// default data type yet convert to report metric None.
        /// </summary>
        private static void BuildChartMetricToReportDataTypeMapping()
        {
            var average = AvailablePartitionTestReportMetricDataType.Average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.ExitToEntryTime] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.ExitToOnLoadTime] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.EntryToOnLoadTime] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.DnsLookupTime] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.DnsLookupTimeAvg] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.FullConnectTime] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.ConnectTime] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.ConnectTimeAvg] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.SslTime] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.SslTimeAvg] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.WaitTime] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.WaitTimeAvg] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.LoadTime] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.LoadTimeAvg] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.ResponseTime] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.ResponseTimeAvg] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.DomInteractiveTime] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.DomLoadedTime] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.DocumentCompleteTime] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.VisuallyCompleteTime] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.ContentLoadTime] = average;
            // Count-named metrics such as RedirectRequestCount and JSErrorsPerPageCount sit in the
            // Average group, so a metric's name does not tell which group it belongs to.
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.RedirectRequestCount] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.JSErrorsPerPageCount] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.NetworkErrors] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.TimeToFirstByteTimePage] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.FirstInputDelay] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.FirstPaint] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.FirstContentfulPaint] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.TimeToInteractive] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.AverageFramesPerSecond] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.FullyLoadedMark] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.FullyVisibleMark] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.AboveTheFoldMark] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.TimeToUserActionMark] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.EngagementTime] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.FirstEngagement] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.TimeonPage] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.TimeToFirstByte] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.ProcessTime] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.AppearTime] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.WireTime] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.ClientTime] = average;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.TotalAjaxTime] = average;

            // Only ItemsSoldCount and Revenue use Total.
            var total = AvailablePartitionTestReportMetricDataType.Total;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.ItemsSoldCount] = total;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.Revenue] = total;

            // Counter group. It includes rates such as BounceRate and ConversionRate, and Counter
            // is also the value ToDefaultReportMetricDataType returns for any unlisted real
            // metric.
            var counter = AvailablePartitionTestReportMetricDataType.Counter;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.PageViewsCount] = counter;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.BounceCount] = counter;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.BounceRate] = counter;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.UniqueVisitCount] = counter;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.PagesPerVisitCount] = counter;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.PageAborts] = counter;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.ConversionCount] = counter;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.ConversionRate] = counter;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.ScreenViewsCount] = AvailablePartitionTestReportMetricDataType.Counter;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.ScreenPerVisitCount] = AvailablePartitionTestReportMetricDataType.Counter;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.RequestCount] = AvailablePartitionTestReportMetricDataType.Counter;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.CrashCount] = counter;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.MemoryWarningCount] = counter;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.SublevelRequestCount] = counter;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.WaterfallsCount] = counter;

            // The four rate-per-document-complete-time metrics default to RateHistogram.
            var histo = AvailablePartitionTestReportMetricDataType.RateHistogram;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.BounceRatePerAverageDocumentCompleteTime] = histo;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.ConversionRatePerAverageDocumentCompleteTime] = histo;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.PageViewRatePerAverageDocumentCompleteTime] = histo;
            _chartRuMetricToReportDataType[AvailableChartRealMetricType.RevenueRatePerAverageDocumentCompleteTime] = histo;

            // Each Apdex chart metric gets its own Apdex data type. The switch in
            // ToChartSyntheticMetric uses the same five pairings in reverse to restore the chart
            // metric from TestTime.
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.Apdex] = AvailablePartitionTestReportMetricDataType.Apdex;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SatisfiedPercent] = AvailablePartitionTestReportMetricDataType.ApdexPercentileSatisfied;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ToleratingPercent] = AvailablePartitionTestReportMetricDataType.ApdexPercentileTolerating;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.FrustratedPercent] = AvailablePartitionTestReportMetricDataType.ApdexPercentileFrustrated;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.NotFrustratedPercent] = AvailablePartitionTestReportMetricDataType.ApdexPercentileNotFrustrated;

            // Average group for synthetic metrics, mostly timings, sizes and per-run counts.
            var average2 = AvailablePartitionTestReportMetricDataType.Average;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.PageSpeedScore] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.DnsLookupTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ConnectTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SslTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SendTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.WaitTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.TimeToFirstByte] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.LoadTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.PrimaryUrlResponseTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ServerResponseTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.DomLoadTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentLoadTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.TestResponseTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.RoundtripTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.FileSize] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.Throughput] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ExternalHostsCount] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ItemsTotalCount] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.JSErrorsPerPageCount] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentLoadErrorCount] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.WebpageThroughput] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.DownloadedBytes] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.DeleteTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.TotalDownloadedBytes] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.RenderStartTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.DocumentCompleteTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.TimeToTitle] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ConnectionCount] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.StartToEndTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.DnsToReceiveInclusiveTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.WaitAndReceiveTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.BottleneckTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.AuthenticationTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.HeloTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.RedirectRequestCount] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.OtherRequestCount] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ImageRequestCount] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ScriptRequestCount] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.HtmlRequestCount] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.CssRequestCount] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.XmlRequestCount] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.FlashRequestCount] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.MediaRequestCount] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.PlayTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.TotalBufferTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.InitialBufferTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.BufferCount] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ClientTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.WireTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.FontRequestCount] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ImageBytes] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ScriptBytes] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.HtmlBytes] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.CssBytes] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.XmlBytes] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.FlashBytes] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.MediaBytes] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.OtherBytes] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.FontBytes] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.RedirectTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SpeedIndex] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ReceivesCount] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ReceiveDataBytes] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SendsCount] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SendDataBytes] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.TestTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.PositiveOffsetTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.NegativeOffsetTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.RoundTripDelayTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.RootDelayTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.RootDispersionTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SelfDownloadedBytes] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.LogoutTime] = average2;
            // MessageBytes has a default data type here but no entry in the synthetic metric
            // tables, so ToReportMetric gives None for it.
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.MessageBytes] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SearchTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ListTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.PublishTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.PublishSize] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SubscribeTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SubscribeSize] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.Hops] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentTypeTimeHtml] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentTypeTimeImage] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentTypeTimeScript] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentTypeTimeCss] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentTypeTimeFlash] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentTypeTimeXml] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentTypeTimeMedia] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentTypeTimeFont] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentTypeTimeOther] = average2;
            // Ping packet loss defaults to Average, while TraceRoutePacketLossPercent in the
            // Counter group below defaults to Counter. The two share one report metric but differ
            // in default data type.
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.PingPacketLossPercent] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ConnectionDuration] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.MaxReceiveRate] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.MaxTransmitRate] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SignalQuality] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SignalStrength] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.HandshakeTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ExpirationTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.FirstPaint] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.FirstContentfulPaint] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.TimeToInteractive] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.VisuallyCompleteTime] = average2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.AverageFramesPerSecond] = average2;

            // Counter group. Availability, down-time and bottleneck percentages sit here next to
            // the failure counts, so being a percentage does not put a metric in Average.
            var counter2 = AvailablePartitionTestReportMetricDataType.Counter;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.AvailabilityPercent] = counter2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentAvailabilityPercent] = counter2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.DnsFailuresCount] = counter2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ConnectionFailuresCount] = counter2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SslFailuresCount] = counter2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ResponseFailuresCount] = counter2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentFailuresCount] = counter2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.InvalidTestsCount] = counter2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.TestsWithJSErrorsCount] = counter2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.LoadFailuresCount] = counter2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.TestFailuresCount] = counter2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.StepContentAvailabilityPercent] = counter2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ZoneCount] = counter2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.BottleneckPercent] = counter2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.RunCount] = counter2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.TraceRoutePacketLossPercent] = counter2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.DownTimePercent] = counter2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SelfBottleneckPercent] = counter2;
            _chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ThirdPartyBottleneckPercent] = counter2;
        }

        /// <summary>
        /// An unlisted real metric defaults to Counter.
        /// </summary>
        public static AvailablePartitionTestReportMetricDataType ToDefaultReportMetricDataType(AvailableChartRealMetricType metricType)
        {
            return RetrieveValue(_chartRuMetricToReportDataType, metricType, AvailablePartitionTestReportMetricDataType.Counter);
        }

        /// <summary>
        /// An unlisted synthetic metric also defaults to Counter, so a new metric added only to the
        /// metric tables would report as a counter.
        /// </summary>
        public static AvailablePartitionTestReportMetricDataType ToDefaultReportMetricDataType(AvailableChartSyntheticMetricType metricType)
        {
            return RetrieveValue(_chartSnMetricToReportDataType, metricType, AvailablePartitionTestReportMetricDataType.Counter);
        }

        /// <summary>
        /// Fills the breakdown/key tables. Mirrored pairs give both directions; the synthetic
        /// aliases after them go only from breakdown to key, so ToReportNonDateKey sees them but
        /// the reverse table does not.
        /// </summary>
        private static void BuildReportBreakdownToNonDateKeyMapping()
        {
            // Node pairs with Location and, further down, Time pairs with Date, so names differ
            // between the two enums.
            Mirror(AvailableReportBreakdown.Node, AvailableLightCustomReportNonDateKey.Location, _reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
            Mirror(AvailableReportBreakdown.ISP, AvailableLightCustomReportNonDateKey.ISP, _reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
            Mirror(AvailableReportBreakdown.City, AvailableLightCustomReportNonDateKey.City, _reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
            Mirror(AvailableReportBreakdown.Test, AvailableLightCustomReportNonDateKey.Test, _reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
            Mirror(AvailableReportBreakdown.Step, AvailableLightCustomReportNonDateKey.TransactionStep, _reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
            Mirror(AvailableReportBreakdown.Time, AvailableLightCustomReportNonDateKey.Date, _reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
            Mirror(AvailableReportBreakdown.Zone, AvailableLightCustomReportNonDateKey.ContentZone, _reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
            Mirror(AvailableReportBreakdown.Host, AvailableLightCustomReportNonDateKey.HostCollection, _reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
            Mirror(AvailableReportBreakdown.Country, AvailableLightCustomReportNonDateKey.Country, _reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
            Mirror(AvailableReportBreakdown.Continent, AvailableLightCustomReportNonDateKey.Continent, _reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
            Mirror(AvailableReportBreakdown.StepName, AvailableLightCustomReportNonDateKey.TransactionStepName, _reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
            Mirror(AvailableReportBreakdown.ASN, AvailableLightCustomReportNonDateKey.ASN, _reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
            Mirror(AvailableReportBreakdown.HopIP, AvailableLightCustomReportNonDateKey.Address, _reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
            Mirror(AvailableReportBreakdown.ErrorType, AvailableLightCustomReportNonDateKey.ErrorType, _reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
            Mirror(AvailableReportBreakdown.ErrorCode, AvailableLightCustomReportNonDateKey.ErrorCode, _reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
            // ErrorLevel pairs with IsChildRequest, and the reverse turns that key back into
            // ErrorLevel.
            Mirror(AvailableReportBreakdown.ErrorLevel, AvailableLightCustomReportNonDateKey.IsChildRequest, _reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
            Mirror(AvailableReportBreakdown.URL, AvailableLightCustomReportNonDateKey.PageUrl, _reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
            Mirror(AvailableReportBreakdown.Monitor, AvailableLightCustomReportNonDateKey.MonitorType, _reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
            Mirror(AvailableReportBreakdown.Facility, AvailableLightCustomReportNonDateKey.Facility, _reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);

            // Synthetic only reports converted to matching actual enums across tables (for light reporting)

            _reportBreakdownToNonDateKey[AvailableReportBreakdown.ErrorDescription] = AvailableLightCustomReportNonDateKey.ErrorCode;
            // Aliases onto keys already mirrored above, so the reverse entry for HostCollection
            // stays Host and the one for TransactionStep stays Step. ToAvailableReportBreakdown
            // restores Domain, StepHopLevel, Level and the hop breakdowns from its test-type and
            // recent-errors rules instead.
            _reportBreakdownToNonDateKey[AvailableReportBreakdown.Domain] = AvailableLightCustomReportNonDateKey.HostCollection;
            _reportBreakdownToNonDateKey[AvailableReportBreakdown.StepHopLevel] = AvailableLightCustomReportNonDateKey.TransactionStep;
            _reportBreakdownToNonDateKey[AvailableReportBreakdown.Level] = AvailableLightCustomReportNonDateKey.TransactionStep;
            _reportBreakdownToNonDateKey[AvailableReportBreakdown.HopNumber] = AvailableLightCustomReportNonDateKey.TransactionStep;
            _reportBreakdownToNonDateKey[AvailableReportBreakdown.HopHostname] = AvailableLightCustomReportNonDateKey.HostCollection;
            _reportBreakdownToNonDateKey[AvailableReportBreakdown.HopCity] = AvailableLightCustomReportNonDateKey.CityExternal;
            _reportBreakdownToNonDateKey[AvailableReportBreakdown.HopCountry] = AvailableLightCustomReportNonDateKey.CountryExternal;
        }

        /// <summary>
        /// Convenience overload that never applies the recent-errors rules.
        /// </summary>
        public static AvailableReportBreakdown ToAvailableReportBreakdown(AvailableDisplayTestType? testType, AvailableLightCustomReportNonDateKey key)
        {
            return ToAvailableReportBreakdown(testType, key, false);
        }

        /// <summary>
        /// Resolves a report key to a breakdown by applying context rules in a fixed order before
        /// the table: the recent-errors rules, then the Dns rule, then the trace-route rules, then
        /// the null-test-type rule. The first match wins. Examples: (TraceRoute, TransactionStep,
        /// true) gives StepHopLevel, because recent errors is checked first; (TraceRoute,
        /// TransactionStep, false) gives HopNumber; (Web, TransactionStep, false) gives Step from
        /// the table; (null, TransactionStep, false) gives StepHopLevel.
        /// </summary>
        public static AvailableReportBreakdown ToAvailableReportBreakdown(AvailableDisplayTestType? testType, AvailableLightCustomReportNonDateKey key, bool isRecentErrors)
        {
            if (isRecentErrors)
            {
                // With isRecentErrors set, TransactionStep and HostCollection take these
                // breakdowns for every test type, ahead of the Dns and trace-route rules. Other
                // keys continue to the checks below.
                if (AvailableLightCustomReportNonDateKey.TransactionStep == key)
                {
                    return AvailableReportBreakdown.StepHopLevel;
                }

                if (AvailableLightCustomReportNonDateKey.HostCollection == key)
                {
                    return AvailableReportBreakdown.Domain;
                }
            }

            // Dns tests report their TransactionStep key as Level. Any other key for Dns falls
            // through to the table.
            if (testType == AvailableDisplayTestType.Dns && AvailableLightCustomReportNonDateKey.TransactionStep == key)
            {
                return AvailableReportBreakdown.Level;
            }

            // Keys outside these four cases fall through to the table, even for trace-route tests.
            // For example, Address returns HopIP through its mirrored pair.
            if (testType == AvailableDisplayTestType.TraceRoute)
            {
                switch (key)
                {
                    case AvailableLightCustomReportNonDateKey.TransactionStep:
                        return AvailableReportBreakdown.HopNumber;
                    case AvailableLightCustomReportNonDateKey.HostCollection:
                        return AvailableReportBreakdown.HopHostname;
                    case AvailableLightCustomReportNonDateKey.CityExternal:
                        return AvailableReportBreakdown.HopCity;
                    case AvailableLightCustomReportNonDateKey.CountryExternal:
                        return AvailableReportBreakdown.HopCountry;
                }
            }

            // A null test type compares unequal to Dns and TraceRoute above, so it can reach this
            // rule only after both were skipped.
            if (testType == null && key == AvailableLightCustomReportNonDateKey.TransactionStep)
            {
                return AvailableReportBreakdown.StepHopLevel;
            }

            // Remaining keys use the mirrored pairs. A key with no pair, such as CityExternal
            // outside trace-route, gives None.
            return RetrieveValue(_reportNonDateKeyToBreakdown, key, AvailableReportBreakdown.None);
        }

        /// <summary>
        /// Forward lookup that includes the synthetic aliases. An unmapped breakdown gives null
        /// rather than a default key.
        /// </summary>
        public static AvailableLightCustomReportNonDateKey? ToReportNonDateKey(AvailableReportBreakdown field)
        {
            return
                RetrieveValue(_reportBreakdownToNonDateKey, field);
        }

        /// <summary>
        /// Fills the dimension/key tables the same way: mirrored pairs, then one-way aliases for
        /// Level and the hop dimensions, which ToChartDimension restores by test type.
        /// </summary>
        private static void BuildChartDimensionToNonDateKeyMapping()
        {
            Mirror(AvailableChartDimension.Test, AvailableLightCustomReportNonDateKey.Test, _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.Node, AvailableLightCustomReportNonDateKey.Location, _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.ISP, AvailableLightCustomReportNonDateKey.ISP, _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.City, AvailableLightCustomReportNonDateKey.City, _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.Step, AvailableLightCustomReportNonDateKey.TransactionStep, _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.StepName, AvailableLightCustomReportNonDateKey.TransactionStepName, _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.Time, AvailableLightCustomReportNonDateKey.Date, _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.Host, AvailableLightCustomReportNonDateKey.HostCollection, _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.Request, AvailableLightCustomReportNonDateKey.PageUrl, _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.Zone, AvailableLightCustomReportNonDateKey.ContentZone, _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.Country, AvailableLightCustomReportNonDateKey.Country, _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.Continent, AvailableLightCustomReportNonDateKey.Continent, _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.ErrorType, AvailableLightCustomReportNonDateKey.ErrorType, _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.ErrorCode, AvailableLightCustomReportNonDateKey.ErrorCode, _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.Facility, AvailableLightCustomReportNonDateKey.Facility, _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.LocationMachineName, AvailableLightCustomReportNonDateKey.LocationMachineName, _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.DestinationIP, AvailableLightCustomReportNonDateKey.FinalAddress, _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);
            Mirror(AvailableChartDimension.GlimpseEventTimestamp, AvailableLightCustomReportNonDateKey.GlimpseEventTimestamp, _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);

            // actual enums that match up under a synthetic alias
            _chartDimensionToNonDateKey[AvailableChartDimension.Level] = AvailableLightCustomReportNonDateKey.TransactionStep;
            // ASN is mirrored, unlike the alias lines around it, so its key converts back to the
            // ASN dimension without any test-type rule.
            Mirror(AvailableChartDimension.ASN, AvailableLightCustomReportNonDateKey.ASN, _reportNonDateKeyTochartDimension, _chartDimensionToNonDateKey);

            // Hop dimensions reuse keys that map back to other dimensions (TransactionStep → Step,
            // HostCollection → Host) or keys with no reverse entry at all, so they come back only
            // through ToChartDimension's trace-route rule.
            _chartDimensionToNonDateKey[AvailableChartDimension.HopNumber] = AvailableLightCustomReportNonDateKey.TransactionStep;
            _chartDimensionToNonDateKey[AvailableChartDimension.HopHostname] = AvailableLightCustomReportNonDateKey.HostCollection;
            _chartDimensionToNonDateKey[AvailableChartDimension.HopIP] = AvailableLightCustomReportNonDateKey.Address;
            _chartDimensionToNonDateKey[AvailableChartDimension.HopCity] = AvailableLightCustomReportNonDateKey.CityExternal;
            _chartDimensionToNonDateKey[AvailableChartDimension.HopCountry] = AvailableLightCustomReportNonDateKey.CountryExternal;
        }

        /// <summary>
        /// An unmapped dimension becomes the Date key, the key mirrored with Time.
        /// </summary>
        public static AvailableLightCustomReportNonDateKey ToReportNonDateKey(AvailableChartDimension field)
        {
            return RetrieveValue(_chartDimensionToNonDateKey, field, AvailableLightCustomReportNonDateKey.Date);
        }

        /// <summary>
        /// Follows the pattern of ToAvailableReportBreakdown, without the recent-errors flag. A Dns
        /// test with TransactionStep gives Level, trace-route tests remap six keys to the hop and
        /// destination dimensions, and everything else uses the mirrored table with Time as the
        /// fallback.
        /// </summary>
        public static AvailableChartDimension ToChartDimension(AvailableDisplayTestType? testType, AvailableLightCustomReportNonDateKey field)
        {
            if (testType == AvailableDisplayTestType.Dns && field == AvailableLightCustomReportNonDateKey.TransactionStep)
            {
                return AvailableChartDimension.Level;
            }

            if (testType == AvailableDisplayTestType.TraceRoute)
            {
                switch (field)
                {
                    case AvailableLightCustomReportNonDateKey.Address:
                        return AvailableChartDimension.HopIP;
                    case AvailableLightCustomReportNonDateKey.TransactionStep:
                        return AvailableChartDimension.HopNumber;
                    case AvailableLightCustomReportNonDateKey.HostCollection:
                        return AvailableChartDimension.HopHostname;
                    case AvailableLightCustomReportNonDateKey.CityExternal:
                        return AvailableChartDimension.HopCity;
                    case AvailableLightCustomReportNonDateKey.CountryExternal:
                        return AvailableChartDimension.HopCountry;
                    case AvailableLightCustomReportNonDateKey.FinalAddress:
                        return AvailableChartDimension.DestinationIP;
                }
            }

            // The Time fallback matches the Date default of
            // ToReportNonDateKey(AvailableChartDimension), so an unknown value in either direction
            // lands on the Time/Date pair.
            return RetrieveValue(_reportNonDateKeyTochartDimension, field, AvailableChartDimension.Time);
        }

        /// <summary>
        /// One-way, name-for-name table with no reverse. A breakdown not listed here converts to
        /// null.
        /// </summary>
        private static void BuildChartBreakdownToDimensionMapping()
        {
            _chartBreakdownToDimension[AvailableChartBreakdown.Test] = AvailableChartDimension.Test;
            _chartBreakdownToDimension[AvailableChartBreakdown.Node] = AvailableChartDimension.Node;
            _chartBreakdownToDimension[AvailableChartBreakdown.ISP] = AvailableChartDimension.ISP;
            _chartBreakdownToDimension[AvailableChartBreakdown.City] = AvailableChartDimension.City;
            _chartBreakdownToDimension[AvailableChartBreakdown.Continent] = AvailableChartDimension.Continent;
            _chartBreakdownToDimension[AvailableChartBreakdown.Country] = AvailableChartDimension.Country;
            _chartBreakdownToDimension[AvailableChartBreakdown.Step] = AvailableChartDimension.Step;
            _chartBreakdownToDimension[AvailableChartBreakdown.StepName] = AvailableChartDimension.StepName;
            _chartBreakdownToDimension[AvailableChartBreakdown.Level] = AvailableChartDimension.Level;
            _chartBreakdownToDimension[AvailableChartBreakdown.Host] = AvailableChartDimension.Host;
            _chartBreakdownToDimension[AvailableChartBreakdown.Request] = AvailableChartDimension.Request;
            _chartBreakdownToDimension[AvailableChartBreakdown.Zone] = AvailableChartDimension.Zone;
            _chartBreakdownToDimension[AvailableChartBreakdown.HostIP] = AvailableChartDimension.HostIP;
            _chartBreakdownToDimension[AvailableChartBreakdown.TracepointValues] = AvailableChartDimension.TracepointValues;
            _chartBreakdownToDimension[AvailableChartBreakdown.ASN] = AvailableChartDimension.ASN;
            _chartBreakdownToDimension[AvailableChartBreakdown.HopNumber] = AvailableChartDimension.HopNumber;
            _chartBreakdownToDimension[AvailableChartBreakdown.HopIP] = AvailableChartDimension.HopIP;
            _chartBreakdownToDimension[AvailableChartBreakdown.HopHostname] = AvailableChartDimension.HopHostname;
            _chartBreakdownToDimension[AvailableChartBreakdown.HopCity] = AvailableChartDimension.HopCity;
            _chartBreakdownToDimension[AvailableChartBreakdown.HopCountry] = AvailableChartDimension.HopCountry;
            _chartBreakdownToDimension[AvailableChartBreakdown.ErrorType] = AvailableChartDimension.ErrorType;
            _chartBreakdownToDimension[AvailableChartBreakdown.ErrorCode] = AvailableChartDimension.ErrorCode;
            _chartBreakdownToDimension[AvailableChartBreakdown.ComparativeTime] = AvailableChartDimension.ComparativeTime;
            _chartBreakdownToDimension[AvailableChartBreakdown.DayOfWeek] = AvailableChartDimension.DayOfWeek;
            _chartBreakdownToDimension[AvailableChartBreakdown.HourOfDay] = AvailableChartDimension.HourOfDay;
            _chartBreakdownToDimension[AvailableChartBreakdown.MinuteOfHour] = AvailableChartDimension.MinuteOfHour;
            _chartBreakdownToDimension[AvailableChartBreakdown.FiveMinutesOfHour] = AvailableChartDimension.FiveMinutesOfHour;
            _chartBreakdownToDimension[AvailableChartBreakdown.Facility] = AvailableChartDimension.Facility;
            _chartBreakdownToDimension[AvailableChartBreakdown.LocationMachineName] = AvailableChartDimension.LocationMachineName;
            _chartBreakdownToDimension[AvailableChartBreakdown.DestinationIP] = AvailableChartDimension.DestinationIP;
            _chartBreakdownToDimension[AvailableChartBreakdown.PageUrl] = AvailableChartDimension.PageUrl;
            _chartBreakdownToDimension[AvailableChartBreakdown.Monitor] = AvailableChartDimension.Monitor;
        }

        /// <summary>
        /// Returns null for a breakdown missing from the table rather than a default dimension.
        /// </summary>
        public static AvailableChartDimension? ToChartDimension(AvailableChartBreakdown breakdown)
        {
            return RetrieveValue(_chartBreakdownToDimension, breakdown);
        }

        /// <summary>
        /// One-way Glimpse breakdown to dimension table. Breakdowns such as TracepointValue,
        /// RecordsKey, Site and GlimpseEvent have no entry and return null.
        /// </summary>
        private static void BuildGlimpseBreakdownToDimensionMapping()
        {
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.PageGroup] = AvailableGlimpseDimension.PageGroup;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Variation] = AvailableGlimpseDimension.Variation;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Page] = AvailableGlimpseDimension.Page;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Ajax] = AvailableGlimpseDimension.Ajax;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Screen] = AvailableGlimpseDimension.Screen;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Request] = AvailableGlimpseDimension.Request;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Continent] = AvailableGlimpseDimension.Continent;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Country] = AvailableGlimpseDimension.Country;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Region] = AvailableGlimpseDimension.Region;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.City] = AvailableGlimpseDimension.City;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Bandwidth] = AvailableGlimpseDimension.Bandwidth;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.ISP] = AvailableGlimpseDimension.ISP;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Company] = AvailableGlimpseDimension.Company;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.ASN] = AvailableGlimpseDimension.ASN;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Browser] = AvailableGlimpseDimension.Browser;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.BrowserAndVersion] = AvailableGlimpseDimension.BrowserAndVersion;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.OS] = AvailableGlimpseDimension.OS;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.OSAndVersion] = AvailableGlimpseDimension.OSAndVersion;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.MobileBrand] = AvailableGlimpseDimension.MobileBrand;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.MobileDevice] = AvailableGlimpseDimension.MobileDevice;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.ScreenResolution] = AvailableGlimpseDimension.ScreenResolution;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.MobileDeviceVersion] = AvailableGlimpseDimension.MobileDeviceVersion;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.PageDomain] = AvailableGlimpseDimension.PageDomain;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Domain] = AvailableGlimpseDimension.Domain;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.ComparativeTime] = AvailableGlimpseDimension.ComparativeTime;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Provider] = AvailableGlimpseDimension.Provider;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.ProviderProduct] = AvailableGlimpseDimension.ProviderProduct;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.ProviderType] = AvailableGlimpseDimension.ProviderType;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.Zones] = AvailableGlimpseDimension.Zones;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.HasRecords] = AvailableGlimpseDimension.HasRecords;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.ErrorMessage] = AvailableGlimpseDimension.ErrorMessage;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.ErrorSource] = AvailableGlimpseDimension.ErrorSource;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.ViewUrl] = AvailableGlimpseDimension.ViewUrl;
            // Waterfall page and adjacent
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.NetworkErrors] = AvailableGlimpseDimension.NetworkErrors;
            _glimpseBreakdownToDimension[AvailableGlimpseBreakdown.StatusCode] = AvailableGlimpseDimension.StatusCode;
        }

        /// <summary>
        /// Shares the name ToChartDimension with the chart-breakdown overload; the argument type
        /// picks which table is read, and both return null on a miss.
        /// </summary>
        public static AvailableGlimpseDimension? ToChartDimension(AvailableGlimpseBreakdown breakdown)
        {
            return RetrieveValue(_glimpseBreakdownToDimension, breakdown);
        }

        /// <summary>
        /// Mirrors Glimpse breakdowns with report keys. Several breakdowns share a key, and the
        /// reverse table keeps the last one written: PageUrl → Page after Request, Screen and Page,
        /// so Request and Screen do not round-trip. None is mirrored with None, so a None breakdown
        /// converts to the None key rather than to null.
        /// </summary>
        private static void BuildGlimpseBreakdownToReportNonDateKeyMapping()
        {
            Mirror(AvailableGlimpseBreakdown.None, AvailableLightCustomReportNonDateKey.None, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.PageGroup, AvailableLightCustomReportNonDateKey.PageGroup, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Variation, AvailableLightCustomReportNonDateKey.Variation, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Request, AvailableLightCustomReportNonDateKey.PageUrl, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            // Screen's reverse entry for PageUrl is overwritten by Page on the next line, just as
            // Request's was by Screen.
            Mirror(AvailableGlimpseBreakdown.Screen, AvailableLightCustomReportNonDateKey.PageUrl, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Page, AvailableLightCustomReportNonDateKey.PageUrl, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Ajax, AvailableLightCustomReportNonDateKey.AjaxUrl, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Continent, AvailableLightCustomReportNonDateKey.Continent, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Country, AvailableLightCustomReportNonDateKey.Country, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Region, AvailableLightCustomReportNonDateKey.Region, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            // City, and ISP further down, pair with the External key variants, not with the City
            // and ISP keys the chart tables use.
            Mirror(AvailableGlimpseBreakdown.City, AvailableLightCustomReportNonDateKey.CityExternal, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Bandwidth, AvailableLightCustomReportNonDateKey.NetworkSpeed, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Company, AvailableLightCustomReportNonDateKey.Organization, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.ASN, AvailableLightCustomReportNonDateKey.ASN, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.ISP, AvailableLightCustomReportNonDateKey.ISPExternal, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Browser, AvailableLightCustomReportNonDateKey.Browser, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.BrowserAndVersion, AvailableLightCustomReportNonDateKey.BrowserVersion, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.OS, AvailableLightCustomReportNonDateKey.OS, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.OSAndVersion, AvailableLightCustomReportNonDateKey.OSVersion, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.MobileBrand, AvailableLightCustomReportNonDateKey.MobileBrand, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.MobileDevice, AvailableLightCustomReportNonDateKey.MobileDevice, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.MobileDeviceVersion, AvailableLightCustomReportNonDateKey.MobileDeviceVersion,
                _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.ScreenResolution, AvailableLightCustomReportNonDateKey.ScreenDimensions, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.PageDomain, AvailableLightCustomReportNonDateKey.HostCollection, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Domain, AvailableLightCustomReportNonDateKey.Domain, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.TracepointValue, AvailableLightCustomReportNonDateKey.Tracepoint, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.ComparativeTime, AvailableLightCustomReportNonDateKey.DateRangeIndex, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Provider, AvailableLightCustomReportNonDateKey.ProviderId, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.ProviderProduct, AvailableLightCustomReportNonDateKey.ProductId, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.ProviderType, AvailableLightCustomReportNonDateKey.ProductType, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.Zones, AvailableLightCustomReportNonDateKey.ContentZone, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.HasRecords, AvailableLightCustomReportNonDateKey.HasWaterfall, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.RecordsKey, AvailableLightCustomReportNonDateKey.GlimpseKey, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.ErrorMessage, AvailableLightCustomReportNonDateKey.ScriptMessage, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.ErrorSource, AvailableLightCustomReportNonDateKey.ScriptUrl, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.ViewUrl, AvailableLightCustomReportNonDateKey.ViewUrl, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.GlimpseEvent, AvailableLightCustomReportNonDateKey.GlimpseEvent, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.GlimpseEventMessage, AvailableLightCustomReportNonDateKey.GlimpseEventMessage, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.GlimpseEventTimestamp, AvailableLightCustomReportNonDateKey.GlimpseEventTimestamp, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            // NetworkErrors pairs with ErrorCode, and StatusCode on the next line pairs with
            // ResponseCode.
            Mirror(AvailableGlimpseBreakdown.NetworkErrors, AvailableLightCustomReportNonDateKey.ErrorCode, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            Mirror(AvailableGlimpseBreakdown.StatusCode, AvailableLightCustomReportNonDateKey.ResponseCode, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
            // Site pairs with the Test key, the same key the chart tables use for their Test
            // breakdown.
            Mirror(AvailableGlimpseBreakdown.Site, AvailableLightCustomReportNonDateKey.Test, _reportNonDateKeyToGlimpseBreakdown, _glimpseBreakdownToReportNonDateKey);
        }

        /// <summary>
        /// Returns null for a breakdown with no pair. Request, Screen and Page all give PageUrl.
        /// </summary>
        public static AvailableLightCustomReportNonDateKey? ToReportNonDateKey(AvailableGlimpseBreakdown field)
        {
            return RetrieveValue(_glimpseBreakdownToReportNonDateKey, field);
        }

        /// <summary>
        /// Reverse lookup: PageUrl returns Page, and a key with no Glimpse pair returns null.
        /// </summary>
        public static AvailableGlimpseBreakdown? ReportNonDateKeyToGlimpseBreakdown(AvailableLightCustomReportNonDateKey field)
        {
            return RetrieveValue(_reportNonDateKeyToGlimpseBreakdown, field);
        }

        /// <summary>
        /// Decodes a numeric flag set into dimension flags, bit by bit: 1 → SuppressSummary, 2 →
        /// IsFilterOnly, 4 → ApplyTopDimensions, 8 → SortByAscending, 16 → SortByDescending. Bits
        /// from 32 up are ignored, and both sort flags can be set together because each bit is
        /// tested on its own. Example: 6 gives IsFilterOnly | ApplyTopDimensions, and 25 gives
        /// SuppressSummary | SortByAscending | SortByDescending.
        /// </summary>
        public static AvailableDataViewDimensionFlags NonDateKeyFlagtoDimensionFlag(long? nonDateKeyFlag)
        {
            var viewFlags = AvailableDataViewDimensionFlags.None;

            // Null means no flags rather than an error.
            if (!nonDateKeyFlag.HasValue)
            {
                return viewFlags;
            }

            if ((nonDateKeyFlag.Value & 2L) != 0)
            {
                viewFlags |= AvailableDataViewDimensionFlags.IsFilterOnly;
            }
            if ((nonDateKeyFlag.Value & 4L) != 0)
            {
                viewFlags |= AvailableDataViewDimensionFlags.ApplyTopDimensions;
            }
            if ((nonDateKeyFlag.Value & 1L) != 0)
            {
                viewFlags |= AvailableDataViewDimensionFlags.SuppressSummary;
            }
            if ((nonDateKeyFlag.Value & 8L) != 0)
            {
                viewFlags |= AvailableDataViewDimensionFlags.SortByAscending;
            }
            if ((nonDateKeyFlag.Value & 16L) != 0)
            {
                viewFlags |= AvailableDataViewDimensionFlags.SortByDescending;
            }

            return viewFlags;
        }

        /// <summary>
        /// Switch-based mapping from Glimpse dimension to report key. It gives the same keys as the
        /// Glimpse breakdown table for same-named members, for example City → CityExternal and
        /// Page, Screen and Request → PageUrl. A dimension without a case, such as NetworkErrors,
        /// throws NotImplementedException instead of returning null.
        /// </summary>
        public static AvailableLightCustomReportNonDateKey GlimpseDimensionToReportNonDateKey(AvailableGlimpseDimension dimension)
        {
            switch (dimension)
            {
                case AvailableGlimpseDimension.PageGroup:
                    return AvailableLightCustomReportNonDateKey.PageGroup;

                case AvailableGlimpseDimension.Variation:
                    return AvailableLightCustomReportNonDateKey.Variation;

                case AvailableGlimpseDimension.Ajax:
                    return AvailableLightCustomReportNonDateKey.AjaxUrl;

                case AvailableGlimpseDimension.Continent:
                    return AvailableLightCustomReportNonDateKey.Continent;

                case AvailableGlimpseDimension.Country:
                    return AvailableLightCustomReportNonDateKey.Country;

                case AvailableGlimpseDimension.Region:
                    return AvailableLightCustomReportNonDateKey.Region;

                case AvailableGlimpseDimension.City:
                    return AvailableLightCustomReportNonDateKey.CityExternal;

                case AvailableGlimpseDimension.Bandwidth:
                    return AvailableLightCustomReportNonDateKey.NetworkSpeed;

                case AvailableGlimpseDimension.ISP:
                    return AvailableLightCustomReportNonDateKey.ISPExternal;

                case AvailableGlimpseDimension.Company:
                    return AvailableLightCustomReportNonDateKey.Organization;

                case AvailableGlimpseDimension.ASN:
                    return AvailableLightCustomReportNonDateKey.ASN;

                case AvailableGlimpseDimension.Browser:
                    return AvailableLightCustomReportNonDateKey.Browser;

                case AvailableGlimpseDimension.BrowserAndVersion:
                    return AvailableLightCustomReportNonDateKey.BrowserVersion;

                case AvailableGlimpseDimension.OS:
                    return AvailableLightCustomReportNonDateKey.OS;

                case AvailableGlimpseDimension.OSAndVersion:
                    return AvailableLightCustomReportNonDateKey.OSVersion;

                case AvailableGlimpseDimension.MobileBrand:
                    return AvailableLightCustomReportNonDateKey.MobileBrand;

                case AvailableGlimpseDimension.MobileDevice:
                    return AvailableLightCustomReportNonDateKey.MobileDevice;

                case AvailableGlimpseDimension.ScreenResolution:
                    return AvailableLightCustomReportNonDateKey.ScreenDimensions;

                case AvailableGlimpseDimension.MobileDeviceVersion:
                    return AvailableLightCustomReportNonDateKey.MobileDeviceVersion;

                case AvailableGlimpseDimension.Domain:
                    return AvailableLightCustomReportNonDateKey.Domain;

                case AvailableGlimpseDimension.PageDomain:
                    return AvailableLightCustomReportNonDateKey.HostCollection;

                case AvailableGlimpseDimension.ProviderProduct:
                    return AvailableLightCustomReportNonDateKey.ProductId;

                case AvailableGlimpseDimension.ProviderType:
                    return AvailableLightCustomReportNonDateKey.ProductType;

                case AvailableGlimpseDimension.ComparativeTime:
                    return AvailableLightCustomReportNonDateKey.DateRangeIndex;

                case AvailableGlimpseDimension.Zones:
                    return AvailableLightCustomReportNonDateKey.ContentZone;

                case AvailableGlimpseDimension.TracepointValue:
                    return AvailableLightCustomReportNonDateKey.Tracepoint;

                case AvailableGlimpseDimension.HasRecords:
                    return AvailableLightCustomReportNonDateKey.HasWaterfall;

                case AvailableGlimpseDimension.ErrorMessage:
                    return AvailableLightCustomReportNonDateKey.ScriptMessage;

                case AvailableGlimpseDimension.ErrorSource:
                    return AvailableLightCustomReportNonDateKey.ScriptUrl;

                case AvailableGlimpseDimension.ViewUrl:
                    return AvailableLightCustomReportNonDateKey.ViewUrl;

                case AvailableGlimpseDimension.GlimpseEvent:
                    return AvailableLightCustomReportNonDateKey.GlimpseEvent;

                case AvailableGlimpseDimension.GlimpseEventMessage:
                    return AvailableLightCustomReportNonDateKey.GlimpseEventMessage;

                case AvailableGlimpseDimension.GlimpseEventTimestamp:
                    return AvailableLightCustomReportNonDateKey.GlimpseEventTimestamp;

                case AvailableGlimpseDimension.StatusCode:
                    return AvailableLightCustomReportNonDateKey.ResponseCode;

                case AvailableGlimpseDimension.Site:
                    return AvailableLightCustomReportNonDateKey.Test;

                // Page, Screen and Request share PageUrl, matching the Glimpse breakdown table,
                // where the same three share that key.
                case AvailableGlimpseDimension.Page:
                case AvailableGlimpseDimension.Screen:
                case AvailableGlimpseDimension.Request:
                    return AvailableLightCustomReportNonDateKey.PageUrl;
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Mirrors chart breakdowns with report keys, then adds one-way aliases for Level and the
        /// hop breakdowns, which ToChartBreakdown restores by test type. Monitor pairs with the
        /// Formula key, and FiveMinutesOfHour pairs with Minute5OfHour.
        /// </summary>
        private static void BuildChartBreakdownToReportNonDateKeyMapping()
        {
            Mirror(AvailableChartBreakdown.Node, AvailableLightCustomReportNonDateKey.Location, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.ISP, AvailableLightCustomReportNonDateKey.ISP, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.City, AvailableLightCustomReportNonDateKey.City, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.Continent, AvailableLightCustomReportNonDateKey.Continent, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.Country, AvailableLightCustomReportNonDateKey.Country, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.Test, AvailableLightCustomReportNonDateKey.Test, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.Host, AvailableLightCustomReportNonDateKey.HostCollection, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.Zone, AvailableLightCustomReportNonDateKey.ContentZone, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.Step, AvailableLightCustomReportNonDateKey.TransactionStep, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.StepName, AvailableLightCustomReportNonDateKey.TransactionStepName, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.Product, AvailableLightCustomReportNonDateKey.Product, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.ErrorType, AvailableLightCustomReportNonDateKey.ErrorType, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.ErrorCode, AvailableLightCustomReportNonDateKey.ErrorCode, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);

            // actual enums that match up under a synthetic alias
            _chartBreakdownToReportNonDateKey[AvailableChartBreakdown.Level] = AvailableLightCustomReportNonDateKey.TransactionStep;
            // ASN is mirrored, so the ASN key maps back to the ASN breakdown directly.
            Mirror(AvailableChartBreakdown.ASN, AvailableLightCustomReportNonDateKey.ASN, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.DayOfWeek, AvailableLightCustomReportNonDateKey.DayOfWeek, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.HourOfDay, AvailableLightCustomReportNonDateKey.HourOfDay, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.MinuteOfHour, AvailableLightCustomReportNonDateKey.MinuteOfHour, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.FiveMinutesOfHour, AvailableLightCustomReportNonDateKey.Minute5OfHour, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.Facility, AvailableLightCustomReportNonDateKey.Facility, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.LocationMachineName, AvailableLightCustomReportNonDateKey.LocationMachineName, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.TracepointValues, AvailableLightCustomReportNonDateKey.Tracepoint, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.ComparativeTime, AvailableLightCustomReportNonDateKey.DateRangeIndex, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.HostIP, AvailableLightCustomReportNonDateKey.Address, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.DestinationIP, AvailableLightCustomReportNonDateKey.FinalAddress, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.PageUrl, AvailableLightCustomReportNonDateKey.PageUrl, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);
            Mirror(AvailableChartBreakdown.Monitor, AvailableLightCustomReportNonDateKey.Formula, _reportNonDateKeyTochartBreakdown, _chartBreakdownToReportNonDateKey);

            // synthetic converted to actual enums
            _chartBreakdownToReportNonDateKey[AvailableChartBreakdown.HopNumber] = AvailableLightCustomReportNonDateKey.TransactionStep;
            // The hop aliases reuse keys mirrored with Step, Host and HostIP, or keys with no
            // reverse entry here, so only ToChartBreakdown's trace-route rule turns those keys
            // back into hop breakdowns.
            _chartBreakdownToReportNonDateKey[AvailableChartBreakdown.HopHostname] = AvailableLightCustomReportNonDateKey.HostCollection;
            _chartBreakdownToReportNonDateKey[AvailableChartBreakdown.HopIP] = AvailableLightCustomReportNonDateKey.Address;
            _chartBreakdownToReportNonDateKey[AvailableChartBreakdown.HopCity] = AvailableLightCustomReportNonDateKey.CityExternal;
            _chartBreakdownToReportNonDateKey[AvailableChartBreakdown.HopCountry] = AvailableLightCustomReportNonDateKey.CountryExternal;

            _chartBreakdownToReportNonDateKey[AvailableChartBreakdown.TracepointValues] = AvailableLightCustomReportNonDateKey.Tracepoint;
            _chartBreakdownToReportNonDateKey[AvailableChartBreakdown.DestinationIP] = AvailableLightCustomReportNonDateKey.FinalAddress;
        }

        /// <summary>
        /// Forward lookup that includes the aliases. An unmapped breakdown gives null.
        /// </summary>
        public static AvailableLightCustomReportNonDateKey? ToReportNonDateKey(AvailableChartBreakdown field)
        {
            return RetrieveValue(_chartBreakdownToReportNonDateKey, field);
        }

        /// <summary>
        /// Uses the same rule order as ToChartDimension: a Dns step becomes Level, trace-route
        /// tests remap six keys to the hop and destination breakdowns, and the rest use the
        /// mirrored table. Example: (TraceRoute, Address) gives HopIP, but (Web, Address) gives
        /// HostIP from the table.
        /// </summary>
        public static AvailableChartBreakdown ToChartBreakdown(AvailableDisplayTestType? testType, AvailableLightCustomReportNonDateKey field)
        {
            if (testType == AvailableDisplayTestType.Dns && AvailableLightCustomReportNonDateKey.TransactionStep == field)
            {
                return AvailableChartBreakdown.Level;
            }

            if (testType == AvailableDisplayTestType.TraceRoute)
            {
                switch (field)
                {
                    case AvailableLightCustomReportNonDateKey.Address:
                        return AvailableChartBreakdown.HopIP;
                    case AvailableLightCustomReportNonDateKey.TransactionStep:
                        return AvailableChartBreakdown.HopNumber;
                    case AvailableLightCustomReportNonDateKey.HostCollection:
                        return AvailableChartBreakdown.HopHostname;
                    case AvailableLightCustomReportNonDateKey.CityExternal:
                        return AvailableChartBreakdown.HopCity;
                    case AvailableLightCustomReportNonDateKey.CountryExternal:
                        return AvailableChartBreakdown.HopCountry;
                    case AvailableLightCustomReportNonDateKey.FinalAddress:
                        return AvailableChartBreakdown.DestinationIP;
                }
            }

            // An unmapped key, such as CityExternal outside trace-route, gives None.
            return RetrieveValue(_reportNonDateKeyTochartBreakdown, field, AvailableChartBreakdown.None);
        }

        /// <summary>
        /// Keyed by raw alert subtype id. Ids 59 and 63 both map to TestTime, and 110 and 133 both
        /// map to Items. An id not assigned here, such as 60, returns None through
        /// ToReportMetricFromAlertSubType.
        /// </summary>
        private static void BuildAlertSubTypeToBackendMetricMapping()
        {
            _alertSubTypeToBackendMetricType[1] = AvailablePartitionTestReportMetricType.FileSize;
            _alertSubTypeToBackendMetricType[2] = AvailablePartitionTestReportMetricType.TotalPageFileSize;
            _alertSubTypeToBackendMetricType[3] = AvailablePartitionTestReportMetricType.ResponseContentSize;

            _alertSubTypeToBackendMetricType[50] = AvailablePartitionTestReportMetricType.DnsTime;
            _alertSubTypeToBackendMetricType[51] = AvailablePartitionTestReportMetricType.ConnectTime;
            _alertSubTypeToBackendMetricType[52] = AvailablePartitionTestReportMetricType.SendTime;
            _alertSubTypeToBackendMetricType[53] = AvailablePartitionTestReportMetricType.WaitTime;
            _alertSubTypeToBackendMetricType[54] = AvailablePartitionTestReportMetricType.ReceiveTime;
            _alertSubTypeToBackendMetricType[55] = AvailablePartitionTestReportMetricType.TimeToFirstByteTimePage;
            _alertSubTypeToBackendMetricType[56] = AvailablePartitionTestReportMetricType.WaitReceiveTime;
            _alertSubTypeToBackendMetricType[57] = AvailablePartitionTestReportMetricType.PageLoadTime;
            _alertSubTypeToBackendMetricType[58] = AvailablePartitionTestReportMetricType.TotalLoadTimePage;
            _alertSubTypeToBackendMetricType[59] = AvailablePartitionTestReportMetricType.TestTime;
            _alertSubTypeToBackendMetricType[61] = AvailablePartitionTestReportMetricType.DomTime;
            _alertSubTypeToBackendMetricType[62] = AvailablePartitionTestReportMetricType.PerceivedLoadTime;
            _alertSubTypeToBackendMetricType[63] = AvailablePartitionTestReportMetricType.TestTime;
            _alertSubTypeToBackendMetricType[64] = AvailablePartitionTestReportMetricType.ServerResponseTime;
            _alertSubTypeToBackendMetricType[65] = AvailablePartitionTestReportMetricType.FtpDeleteTime;
            _alertSubTypeToBackendMetricType[66] = AvailablePartitionTestReportMetricType.DocumentCompleteTime;

            _alertSubTypeToBackendMetricType[100] = AvailablePartitionTestReportMetricType.PingRoundTripTime;
            _alertSubTypeToBackendMetricType[101] = AvailablePartitionTestReportMetricType.PingPacketLossPct;

            _alertSubTypeToBackendMetricType[110] = AvailablePartitionTestReportMetricType.Items;
            _alertSubTypeToBackendMetricType[111] = AvailablePartitionTestReportMetricType.ExternalHosts;
            _alertSubTypeToBackendMetricType[112] = AvailablePartitionTestReportMetricType.Connections;

            _alertSubTypeToBackendMetricType[130] = AvailablePartitionTestReportMetricType.StartToEndTime;
            _alertSubTypeToBackendMetricType[131] = AvailablePartitionTestReportMetricType.ImpactTime;
            _alertSubTypeToBackendMetricType[132] = AvailablePartitionTestReportMetricType.ImpactTimePct;
            _alertSubTypeToBackendMetricType[133] = AvailablePartitionTestReportMetricType.Items;
            _alertSubTypeToBackendMetricType[134] = AvailablePartitionTestReportMetricType.ItemErrors;

            _alertSubTypeToBackendMetricType[140] = AvailablePartitionTestReportMetricType.AvailabilityPagePct;
            _alertSubTypeToBackendMetricType[141] = AvailablePartitionTestReportMetricType.AvailabilityContentPct;
            _alertSubTypeToBackendMetricType[142] = AvailablePartitionTestReportMetricType.DownTimePct;

            // Insertion order does not matter to a dictionary, so writing ids 190 to 194 out of
            // order has no effect on lookups.
            _alertSubTypeToBackendMetricType[192] = AvailablePartitionTestReportMetricType.SpeedIndex;
            _alertSubTypeToBackendMetricType[191] = AvailablePartitionTestReportMetricType.UniqueASNs;
            _alertSubTypeToBackendMetricType[190] = AvailablePartitionTestReportMetricType.UniqueCities;
            _alertSubTypeToBackendMetricType[193] = AvailablePartitionTestReportMetricType.UniqueCountries;
            _alertSubTypeToBackendMetricType[194] = AvailablePartitionTestReportMetricType.Hops;

            _alertSubTypeToBackendMetricType[195] = AvailablePartitionTestReportMetricType.HandshakeTime;
            _alertSubTypeToBackendMetricType[196] = AvailablePartitionTestReportMetricType.ExpirationTime;
        }

        /// <summary>
        /// Casts the enum to int and defers to the id-based lookup, so both overloads share one
        /// table and one fallback.
        /// </summary>
        public static AvailablePartitionTestReportMetricType ToReportMetric(AvailableAlertSubtype alertSubtype)
        {
            return ToReportMetricFromAlertSubType((int)alertSubtype);
        }

        /// <summary>
        /// A missing id gives report metric None rather than throwing.
        /// </summary>
        public static AvailablePartitionTestReportMetricType ToReportMetricFromAlertSubType(int alertSubtypeId)
        {
            return RetrieveValue(_alertSubTypeToBackendMetricType, alertSubtypeId, AvailablePartitionTestReportMetricType.None);
        }

        /// <summary>
        /// Switch from Glimpse report type to breakdown. Most names match, but Pages → Page,
        /// Resolution → ScreenResolution, Devices → MobileDevice and Tracepoint → TracepointValue.
        /// A report type without a case returns null.
        /// </summary>
        public static AvailableGlimpseBreakdown? ToGlimpseBreakdown(AvailableGlimpseReportType glimpseReportType)
        {
            switch (glimpseReportType)
            {
                case AvailableGlimpseReportType.Site:
                    return AvailableGlimpseBreakdown.Site;

                case AvailableGlimpseReportType.Pages:
                    return AvailableGlimpseBreakdown.Page;

                case AvailableGlimpseReportType.Continent:
                    return AvailableGlimpseBreakdown.Continent;

                case AvailableGlimpseReportType.Country:
                    return AvailableGlimpseBreakdown.Country;

                case AvailableGlimpseReportType.Region:
                    return AvailableGlimpseBreakdown.Region;

                case AvailableGlimpseReportType.City:
                    return AvailableGlimpseBreakdown.City;

                case AvailableGlimpseReportType.ASN:
                    return AvailableGlimpseBreakdown.ASN;

                case AvailableGlimpseReportType.ISP:
                    return AvailableGlimpseBreakdown.ISP;

                case AvailableGlimpseReportType.Company:
                    return AvailableGlimpseBreakdown.Company;

                case AvailableGlimpseReportType.Browser:
                    return AvailableGlimpseBreakdown.Browser;

                case AvailableGlimpseReportType.OS:
                    return AvailableGlimpseBreakdown.OS;

                case AvailableGlimpseReportType.Resolution:
                    return AvailableGlimpseBreakdown.ScreenResolution;

                case AvailableGlimpseReportType.Devices:
                    return AvailableGlimpseBreakdown.MobileDevice;

                case AvailableGlimpseReportType.Tracepoint:
                    return AvailableGlimpseBreakdown.TracepointValue;

                case AvailableGlimpseReportType.PageDomain:
                    return AvailableGlimpseBreakdown.PageDomain;

                case AvailableGlimpseReportType.Domain:
                    return AvailableGlimpseBreakdown.Domain;

                case AvailableGlimpseReportType.Request:
                    return AvailableGlimpseBreakdown.Request;

                case AvailableGlimpseReportType.Screen:
                    return AvailableGlimpseBreakdown.Screen;

                case AvailableGlimpseReportType.Provider:
                    return AvailableGlimpseBreakdown.Provider;

                case AvailableGlimpseReportType.Zones:
                    return AvailableGlimpseBreakdown.Zones;

                case AvailableGlimpseReportType.Ajax:
                    return AvailableGlimpseBreakdown.Ajax;
            }

            return null;
        }

        /// <summary>
        /// Inverse of ToGlimpseBreakdown, with the same twenty-one pairs. A breakdown without a
        /// report type, such as Variation, returns null.
        /// </summary>
        public static AvailableGlimpseReportType? ToGlimpseReportType(AvailableGlimpseBreakdown glimpseReportType)
        {
            switch (glimpseReportType)
            {
                case AvailableGlimpseBreakdown.Site:
                    return AvailableGlimpseReportType.Site;

                case AvailableGlimpseBreakdown.Page:
                    return AvailableGlimpseReportType.Pages;

                case AvailableGlimpseBreakdown.Continent:
                    return AvailableGlimpseReportType.Continent;

                case AvailableGlimpseBreakdown.Country:
                    return AvailableGlimpseReportType.Country;

                case AvailableGlimpseBreakdown.Region:
                    return AvailableGlimpseReportType.Region;

                case AvailableGlimpseBreakdown.City:
                    return AvailableGlimpseReportType.City;

                case AvailableGlimpseBreakdown.ASN:
                    return AvailableGlimpseReportType.ASN;

                case AvailableGlimpseBreakdown.ISP:
                    return AvailableGlimpseReportType.ISP;

                case AvailableGlimpseBreakdown.Company:
                    return AvailableGlimpseReportType.Company;

                case AvailableGlimpseBreakdown.Browser:
                    return AvailableGlimpseReportType.Browser;

                case AvailableGlimpseBreakdown.OS:
                    return AvailableGlimpseReportType.OS;

                case AvailableGlimpseBreakdown.ScreenResolution:
                    return AvailableGlimpseReportType.Resolution;

                case AvailableGlimpseBreakdown.MobileDevice:
                    return AvailableGlimpseReportType.Devices;

                case AvailableGlimpseBreakdown.TracepointValue:
                    return AvailableGlimpseReportType.Tracepoint;

                case AvailableGlimpseBreakdown.Domain:
                    return AvailableGlimpseReportType.Domain;

                case AvailableGlimpseBreakdown.PageDomain:
                    return AvailableGlimpseReportType.PageDomain;

                case AvailableGlimpseBreakdown.Request:
                    return AvailableGlimpseReportType.Request;

                case AvailableGlimpseBreakdown.Screen:
                    return AvailableGlimpseReportType.Screen;

                case AvailableGlimpseBreakdown.Provider:
                    return AvailableGlimpseReportType.Provider;

                case AvailableGlimpseBreakdown.Zones:
                    return AvailableGlimpseReportType.Zones;

                case AvailableGlimpseBreakdown.Ajax:
                    return AvailableGlimpseReportType.Ajax;
            }

            return null;
        }

        /// <summary>
        /// Six mirrored pairs between Glimpse report types and partition report types. Pages pairs
        /// with the generic Glimpse partition type.
        /// </summary>
        private static void BuildGlimpseReportTypeToPartitionReportTypeMapping()
        {
            Mirror(AvailableGlimpseReportType.Pages, AvailablePartitionTestReportType.Glimpse, _partionReportTypeToGlimpseReportType, _glimpseReportTypeToPartionReportType);
            Mirror(AvailableGlimpseReportType.Ajax, AvailablePartitionTestReportType.GlimpseAjaxRaw, _partionReportTypeToGlimpseReportType, _glimpseReportTypeToPartionReportType);
            Mirror(AvailableGlimpseReportType.Provider, AvailablePartitionTestReportType.GlimpseProviderProductRaw, _partionReportTypeToGlimpseReportType, _glimpseReportTypeToPartionReportType);
            Mirror(AvailableGlimpseReportType.Zones, AvailablePartitionTestReportType.GlimpseWebZoneRaw, _partionReportTypeToGlimpseReportType, _glimpseReportTypeToPartionReportType);
            Mirror(AvailableGlimpseReportType.Request, AvailablePartitionTestReportType.GlimpseMobileRequest, _partionReportTypeToGlimpseReportType, _glimpseReportTypeToPartionReportType);
            Mirror(AvailableGlimpseReportType.Screen, AvailablePartitionTestReportType.GlimpseMobileScreen, _partionReportTypeToGlimpseReportType, _glimpseReportTypeToPartionReportType);
        }

        /// <summary>
        /// An unmapped partition type becomes Pages, the member paired with Glimpse, so unknown
        /// inputs collapse onto that pair.
        /// </summary>
        public static AvailableGlimpseReportType ConvertPartitionReportTypeToGlimpseReportType(AvailablePartitionTestReportType partitionReportType)
        {
            return RetrieveValue(_partionReportTypeToGlimpseReportType, partitionReportType, AvailableGlimpseReportType.Pages);
        }

        /// <summary>
        /// An unmapped Glimpse report type, such as Country, becomes the Glimpse partition type.
        /// </summary>
        public static AvailablePartitionTestReportType ConvertGlimpseReportTypeToPartitionReportType(AvailableGlimpseReportType reportType)
        {
            return RetrieveValue(_glimpseReportTypeToPartionReportType, reportType, AvailablePartitionTestReportType.Glimpse);
        }
    }
}
