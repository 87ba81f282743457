using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Totals of the requests of one page that fall into a group (content zone, host collection,
    /// tag type): request and failure counts, response bytes, the span from the first request
    /// start to the last request end, and the impact time, the share of the time to
    /// document-complete the group's requests were loading (overlapping requests of several
    /// groups split the time). Requests are added as waterfall metrics and summed by
    /// FinalizeResults; derived classes add their key and own values.
    /// </summary>
    [DataContract]
    public abstract class BaseZoneData : BaseVersionedData, ICloneable, IComparable, IEquatable<BaseZoneData>, IJsonReaderWriter, IKey, IRandomize
    {
        public const byte CurrentVersionValueZone = 5;
        public const string RandomizeVersionZoneKey = "BaseZoneData.Version";
        public const string RandomizeCountRequestsKey = "BaseZoneData.CountRequests";
        public const string RandomizeTimeMSecKey = "BaseZoneData.TimeMSec";

        protected const string JsonSubKeyCounters = "Counters";
        protected const string JsonKeyTimings = "Timings";
        private const string JsonSubKeyRequests = "Requests";
        private const string JsonSubKeyFailures = "Failures";
        private const string JsonSubKeyBytes = "Bytes";
        private const string JsonSubKeyJsErrors = "JsErrors";
        private const string JsonSubKeyImpact = "Impact";
        private const string JsonSubKeyStartToEnd = "StartToEnd";
        private const string JsonSubKeyStart = "Start";

        private static readonly RandomizeParameter RandomizeVersionZone = new RandomizeParameter(RandomizeVersionZoneKey, CurrentVersionValueZone);
        private static readonly RandomizeParameter RandomizeCountRequests = new RandomizeParameter(RandomizeCountRequestsKey, 1, 50);
        private static readonly RandomizeParameter RandomizeTimeMSec = new RandomizeParameter(RandomizeTimeMSecKey, 0, 10000);

        protected List<SyntheticNodeWaterfallMetric> _listMetrics = new List<SyntheticNodeWaterfallMetric>();
        private byte _versionZone = CurrentVersionValueZone;

        protected BaseZoneData()
        {
        }

        protected BaseZoneData(BaseZoneData copyFrom) : base(copyFrom)
        {
            _versionZone = copyFrom._versionZone;
            CountRequests = copyFrom.CountRequests;
            CountRequestFailures = copyFrom.CountRequestFailures;
            CountResponseBytes = copyFrom.CountResponseBytes;
            CountJsErrors = copyFrom.CountJsErrors;
            StartTimeMSec = copyFrom.StartTimeMSec;
            StartToEndTimeMSec = copyFrom.StartToEndTimeMSec;
            ImpactTimeMSec = copyFrom.ImpactTimeMSec;
            // The list itself is new, but the metrics in it are the same objects as in the source.
            _listMetrics = new List<SyntheticNodeWaterfallMetric>(copyFrom._listMetrics);
        }

        [DataMember] public int CountRequests { get; set; }
        [DataMember] public int CountRequestFailures { get; set; }
        [DataMember] public int CountResponseBytes { get; set; }
        [DataMember] public short CountJsErrors { get; set; }
        /// <summary>Start of the group's first request, from the start of the page.</summary>
        [DataMember] public int? StartTimeMSec { get; set; }
        [DataMember] public int StartToEndTimeMSec { get; set; }
        /// <summary>The group's share of the time to document-complete; null until impacts are computed.</summary>
        [DataMember] public int? ImpactTimeMSec { get; set; }

        public bool IsReadFromBinary { get; protected set; }
        public IList<SyntheticNodeWaterfallMetric> ListMetrics => _listMetrics;

        public virtual byte JsonVersion => 1;
        public abstract object Key { get; }
        /// <summary>Whether response bytes count headers too (total bytes) or the content only.</summary>
        public virtual bool UseTotalBytes => false;
        public virtual int JsonSize => 1;

        public virtual List<AvailableLightCustomReportNonDateKey> RegisteredDimensions => new List<AvailableLightCustomReportNonDateKey>();

        /// <summary>
        /// Every metric listed here must have a case in GetMetricValue, or reports get no value for
        /// it.
        /// </summary>
        public virtual List<AvailablePartitionTestReportMetricType> RegisteredMetrics => new List<AvailablePartitionTestReportMetricType>
        {
            AvailablePartitionTestReportMetricType.CountItems,
            AvailablePartitionTestReportMetricType.CountItemErrors,
            AvailablePartitionTestReportMetricType.ResponseContentSize,
            AvailablePartitionTestReportMetricType.StartToEndTime,
            AvailablePartitionTestReportMetricType.ImpactTime,
        };

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValueZone, RandomizeVersionZoneKey);
        }

        /// <summary>From the earliest request start to the latest request end (final metrics of redirects).</summary>
        public static int GetStartToEndTimeMsec(IEnumerable<SyntheticNodeWaterfallMetric> listMetrics)
        {
            int? start = null, end = null;
            // A null list is treated as empty.
            foreach (SyntheticNodeWaterfallMetric metric in listMetrics ?? Enumerable.Empty<SyntheticNodeWaterfallMetric>())
            {
                int metricStart = metric.StartTimeMSec;
                // The start comes from the metric as added and the duration from its final metric.
                // A negative total time counts as 0.
                int metricEnd = metricStart + Math.Max(0, metric.GetFinalMetric().TotalTimeMSec);
                start = Math.Min(start ?? metricStart, metricStart);
                end = Math.Max(end ?? metricEnd, metricEnd);
            }
            // A null or empty list gives 0. Example: requests at 100 ms lasting 50 and at 120 ms
            // lasting 200 give 320 − 100 = 220.
            return start.HasValue ? end.Value - start.Value : 0;
        }

        public double? GetImpactPct(int timeMSec)
        {
            // Null when the time is 0 or less or no impact is known. Example: 300 ms impact of
            // 1200 ms gives 25.0.
            return 0 < timeMSec && ImpactTimeMSec.HasValue ? 100.0 * ImpactTimeMSec.Value / timeMSec : (double?)null;
        }

        public void Add(SyntheticNodeWaterfallMetric metric)
        {
            // Null metrics are ignored, so the list never holds null.
            if (metric != null) _listMetrics.Add(metric);
        }

        /// <summary>Sums the added requests (called once all requests are added).</summary>
        public virtual void FinalizeResults()
        {
            // With no requests added, the totals are left as they are, so values read from storage
            // or aggregated are not wiped. CountJsErrors and ImpactTimeMSec are never touched
            // here.
            if (_listMetrics.Count == 0) return;
            CountRequests = 0;
            CountRequestFailures = 0;
            CountResponseBytes = 0;
            // The start must be null before the loop so that the first request's start is taken by
            // the Math.Min in FinalizeResult.
            StartTimeMSec = null;
            foreach (SyntheticNodeWaterfallMetric metric in _listMetrics)
            {
                FinalizeResult(metric);
            }
            StartToEndTimeMSec = GetStartToEndTimeMsec(_listMetrics);
        }

        protected virtual void FinalizeResult(SyntheticNodeWaterfallMetric metric)
        {
            SyntheticNodeWaterfallMetric final = metric.GetFinalMetric();
            CountRequests++;
            if (final.IsError) CountRequestFailures++;
            CountResponseBytes += UseTotalBytes ? final.TotalBytes : final.GetContentBytes();
            // The start is that of the request as added, not of its final metric, matching
            // GetStartToEndTimeMsec.
            StartTimeMSec = Math.Min(StartTimeMSec ?? metric.StartTimeMSec, metric.StartTimeMSec);
        }

        /// <summary>Adds the totals of another group with the same key (pages aggregated together).</summary>
        public virtual void Aggregate(BaseZoneData data)
        {
            if (data == null) return;
            CountRequests += data.CountRequests;
            CountRequestFailures += data.CountRequestFailures;
            CountResponseBytes += data.CountResponseBytes;
            // JS errors are stored as short, so the sum stops at short.MaxValue instead of
            // wrapping.
            CountJsErrors = (short)Math.Min(short.MaxValue, CountJsErrors + data.CountJsErrors);
            // Spans of separate pages are added up, not merged into one span.
            StartToEndTimeMSec += data.StartToEndTimeMSec;
            if (data.StartTimeMSec.HasValue) StartTimeMSec = Math.Min(StartTimeMSec ?? data.StartTimeMSec.Value, data.StartTimeMSec.Value);
            // The impact stays null until at least one aggregated group has an impact.
            if (data.ImpactTimeMSec.HasValue) ImpactTimeMSec = (ImpactTimeMSec ?? 0) + data.ImpactTimeMSec.Value;
        }

        /// <summary>Marks the time slices in which requests of this group were loading.</summary>
        public void PrepareImpact(IList<ImpactData> impacts, bool isWireClient)
        {
            if (impacts == null) return;
            // Without wire-client mode the impact restarts at 0 so FinalizeImpactData fills it
            // fresh. In wire-client mode the current value is kept, and FinalizeImpactData adds
            // its share to it.
            if (!isWireClient) ImpactTimeMSec = 0;
            foreach (SyntheticNodeWaterfallMetric metric in _listMetrics)
            {
                int start = metric.StartTimeMSec;
                // A negative total time counts as 0, as in GetStartToEndTimeMsec.
                int end = start + Math.Max(0, metric.GetFinalMetric().TotalTimeMSec);
                foreach (ImpactData slice in impacts)
                {
                    // The overlap test is half-open: a request ending exactly at a slice start, or
                    // starting at a slice end, does not mark that slice. A zero-length request
                    // marks a slice only when it lies strictly inside it.
                    if (slice.StartMSec < end && start < slice.EndMSec) slice.Add(this);
                }
            }
        }

        #region Report data

        public virtual double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.CountItems: return CountRequests;
                case AvailablePartitionTestReportMetricType.CountItemErrors: return CountRequestFailures;
                case AvailablePartitionTestReportMetricType.ResponseContentSize: return CountResponseBytes;
                case AvailablePartitionTestReportMetricType.StartToEndTime: return StartToEndTimeMSec;
                case AvailablePartitionTestReportMetricType.ImpactTime: return ImpactTimeMSec;
                default: return null;
            }
        }

        public virtual bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? value = GetMetricValue(metricType, helperData);
            // Metrics this group has no value for are not aggregated, and false tells the caller
            // so.
            if (value.HasValue) measurement.Aggregate(value.Value);
            return value.HasValue;
        }

        public virtual object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            return null;
        }

        public virtual bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            // Passes itself as the macro delegate, so derived overrides are used for nested macros
            // too.
            return HandleMacros(keyword, parameters, out result, HandleMacros);
        }

        public virtual bool HandleMacros(string keyword, string[] parameters, out string result, StringUtility.MacroDelegate delMacro)
        {
            // Keywords match case-insensitively. A null or unknown keyword sets result to null,
            // and the method returns false.
            switch (keyword?.ToLowerInvariant())
            {
                case "counterrequest": result = CountRequests.ToString(CultureInfo.InvariantCulture); break;
                case "counterfailure": result = CountRequestFailures.ToString(CultureInfo.InvariantCulture); break;
                case "counterbytes": result = CountResponseBytes.ToString(CultureInfo.InvariantCulture); break;
                // A missing impact yields an empty string but still counts as handled.
                case "impacttime": result = ImpactTimeMSec?.ToString(CultureInfo.InvariantCulture) ?? string.Empty; break;
                case "starttoendtime": result = StartToEndTimeMSec.ToString(CultureInfo.InvariantCulture); break;
                default: result = null; break;
            }
            return result != null;
        }

        #endregion

        public abstract object Clone();

        public abstract int CompareTo(object other);

        public virtual void Clear()
        {
            CountRequests = 0;
            CountRequestFailures = 0;
            CountResponseBytes = 0;
            CountJsErrors = 0;
            StartTimeMSec = null;
            StartToEndTimeMSec = 0;
            ImpactTimeMSec = null;
            _listMetrics.Clear();
        }

        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear runs first so the request list and JS errors do not keep earlier values.
            Clear();
            _versionZone = RandomizeUtility.RandomByte(parameters, RandomizeVersionZone);
            CountRequests = RandomizeUtility.RandomInt(parameters, RandomizeCountRequests);
            // Derived values keep the random data consistent. Example: 27 requests give 2 failures
            // and 27000 bytes, and impact is half the start-to-end time.
            CountRequestFailures = CountRequests / 10;
            CountResponseBytes = 1000 * CountRequests;
            StartTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeTimeMSec);
            StartToEndTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeTimeMSec);
            ImpactTimeMSec = StartToEndTimeMSec / 2;
        }

        public bool Equals(BaseZoneData other)
        {
            // The zone version is compared only when both objects were read from binary. The key
            // and the request list are not part of this comparison.
            return other != null
                && (!IsReadFromBinary || !other.IsReadFromBinary || _versionZone == other._versionZone)
                && CountRequests == other.CountRequests
                && CountRequestFailures == other.CountRequestFailures
                && CountResponseBytes == other.CountResponseBytes
                && CountJsErrors == other.CountJsErrors
                && StartTimeMSec == other.StartTimeMSec
                && StartToEndTimeMSec == other.StartToEndTimeMSec
                && ImpactTimeMSec == other.ImpactTimeMSec;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "requests={0}, failures={1}, bytes={2}, start-to-end={3}, impact={4}",
                CountRequests, CountRequestFailures, CountResponseBytes, StartToEndTimeMSec, ImpactTimeMSec);
        }

        #region IO<->BinaryReader/BinaryWriter

        public override void Write(BinaryWriter writer)
        {
            // Derived classes extend the NoEndOfRecord methods, so the end-of-record marker is
            // written only once, after all their fields.
            WriteNoEndOfRecord(writer);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            ReadNoEndOfRecord(reader);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// The field order here must match ReadNoEndOfRecord exactly: version byte, three Int32,
        /// one Int16, nullable start, Int32, nullable impact.
        /// </summary>
        public virtual void WriteNoEndOfRecord(BinaryWriter writer)
        {
            writer.Write(ValidateVersionForWriting(ref _versionZone, CurrentVersionValueZone));
            writer.Write(CountRequests);
            writer.Write(CountRequestFailures);
            writer.Write(CountResponseBytes);
            writer.Write(CountJsErrors);
            writer.WriteNullable(StartTimeMSec);
            writer.Write(StartToEndTimeMSec);
            writer.WriteNullable(ImpactTimeMSec);
        }

        public virtual void ReadNoEndOfRecord(BinaryReader reader)
        {
            IsReadFromBinary = true;
            _versionZone = reader.ReadByte();
            CountRequests = reader.ReadInt32();
            CountRequestFailures = reader.ReadInt32();
            CountResponseBytes = reader.ReadInt32();
            CountJsErrors = reader.ReadInt16();
            BinaryFileUtility.ReadNullable(reader, out int? startTimeMSec);
            StartTimeMSec = startTimeMSec;
            StartToEndTimeMSec = reader.ReadInt32();
            BinaryFileUtility.ReadNullable(reader, out int? impactTimeMSec);
            ImpactTimeMSec = impactTimeMSec;
        }

        #endregion

        #region IO<->JSON

        public virtual void Write(out JsonObject writer)
        {
            var dictionary = new Dictionary<string, JsonObject>();
            Write(dictionary);
            writer = new JsonObject(dictionary);
        }

        public virtual void Read(JsonObject reader)
        {
            Read(reader.DictionaryObject);
        }

        /// <summary>Writes the "Counters" and "Timings" sub-dictionaries (always both; derived classes add to them).</summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            IDictionary<string, JsonObject> counters = JsonObject.GetJsonDictionaryForWriting(writer, JsonSubKeyCounters);
            counters[JsonSubKeyRequests] = new JsonObject((long)CountRequests);
            // Zero failures and zero JS errors are left out. Reading treats a missing key as 0, so
            // they come back unchanged.
            if (CountRequestFailures != 0) counters[JsonSubKeyFailures] = new JsonObject((long)CountRequestFailures);
            counters[JsonSubKeyBytes] = new JsonObject((long)CountResponseBytes);
            if (CountJsErrors != 0) counters[JsonSubKeyJsErrors] = new JsonObject((long)CountJsErrors);
            IDictionary<string, JsonObject> timings = JsonObject.GetJsonDictionaryForWriting(writer, JsonKeyTimings);
            // Null start and null impact are left out. Reading checks for the key, so they come
            // back as null rather than 0.
            if (StartTimeMSec.HasValue) timings[JsonSubKeyStart] = new JsonObject((long)StartTimeMSec.Value);
            timings[JsonSubKeyStartToEnd] = new JsonObject((long)StartToEndTimeMSec);
            if (ImpactTimeMSec.HasValue) timings[JsonSubKeyImpact] = new JsonObject((long)ImpactTimeMSec.Value);
        }

        public virtual void ReadDictionary(IDictionary<string, JsonObject> dictionary)
        {
            IDictionary<string, JsonObject> counters = JsonObject.GetJsonDictionaryForReading(dictionary, JsonSubKeyCounters);
            CountRequests = (int)GetInteger(counters, JsonSubKeyRequests);
            CountRequestFailures = (int)GetInteger(counters, JsonSubKeyFailures);
            CountResponseBytes = (int)GetInteger(counters, JsonSubKeyBytes);
            CountJsErrors = (short)GetInteger(counters, JsonSubKeyJsErrors);
            IDictionary<string, JsonObject> timings = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);
            // The key check is what tells a missing value (null) from a stored 0.
            StartTimeMSec = timings != null && timings.ContainsKey(JsonSubKeyStart) ? (int)GetInteger(timings, JsonSubKeyStart) : (int?)null;
            StartToEndTimeMSec = (int)GetInteger(timings, JsonSubKeyStartToEnd);
            ImpactTimeMSec = timings != null && timings.ContainsKey(JsonSubKeyImpact) ? (int)GetInteger(timings, JsonSubKeyImpact) : (int?)null;
        }

        private static long GetInteger(IDictionary<string, JsonObject> dictionary, string key)
        {
            // A missing dictionary, a missing key or a non-integer value all read as 0.
            return dictionary != null && dictionary.TryGetValue(key, out JsonObject json) && json.IsInteger ? json.IntegerObject : 0L;
        }

        #endregion

        #region IO<->XML

        /// <summary>
        /// XML carries neither JS errors nor the start time, and ReadNode leaves both as they are.
        /// </summary>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            XmlNode counters = XmlUtility.GetXmlNodeForWriting(parent, document, JsonSubKeyCounters);
            XmlUtility.GetXmlNodeForWritingValue(counters, document, JsonSubKeyRequests, CountRequests);
            XmlUtility.GetXmlNodeForWritingValue(counters, document, JsonSubKeyFailures, CountRequestFailures);
            XmlUtility.GetXmlNodeForWritingValue(counters, document, JsonSubKeyBytes, CountResponseBytes);
            XmlNode timings = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyTimings);
            XmlUtility.GetXmlNodeForWritingValue(timings, document, JsonSubKeyStartToEnd, StartToEndTimeMSec);
            if (ImpactTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(timings, document, JsonSubKeyImpact, ImpactTimeMSec.Value);
        }

        public virtual void ReadNode(XmlNode parent)
        {
            XmlNode counters = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyCounters);
            CountRequests = GetXmlInt(counters, JsonSubKeyRequests) ?? 0;
            CountRequestFailures = GetXmlInt(counters, JsonSubKeyFailures) ?? 0;
            CountResponseBytes = GetXmlInt(counters, JsonSubKeyBytes) ?? 0;
            XmlNode timings = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTimings);
            StartToEndTimeMSec = GetXmlInt(timings, JsonSubKeyStartToEnd) ?? 0;
            // A missing Impact node reads as null, not 0.
            ImpactTimeMSec = GetXmlInt(timings, JsonSubKeyImpact);
        }

        private static int? GetXmlInt(XmlNode parent, string name)
        {
            XmlNode node = parent == null ? null : XmlUtility.GetXmlNodeForReading(parent, name);
            return node == null ? (int?)null : XmlUtility.GetXmlNodeInt(node);
        }

        #endregion

        #region IO<->Monitor

        protected virtual string GetMonitorHeaderKey(MonitorFormat format) => "Key";
        protected virtual string GetMonitorHeaderAdditional(MonitorFormat format) => string.Empty;
        protected virtual string GetMonitorContentKey(MonitorFormat format) => Key?.ToString();
        protected virtual string GetMonitorContentAdditional(MonitorFormat format) => string.Empty;

        public override string GetMonitorHeader(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Table().Tr().Th(GetMonitorHeaderKey(format)).Th("Requests").Th("Failures").Th("Bytes").Th("Start-to-End").Th("Impact")
                .Append(GetMonitorHeaderAdditional(format)).TrEnd();
            return writer.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Tr().Td(GetMonitorContentKey(format)).Td(CountRequests).Td(CountRequestFailures).Td(CountResponseBytes).Td(StartToEndTimeMSec)
                .Td(ImpactTimeMSec?.ToString(CultureInfo.InvariantCulture) ?? "&nbsp;").Append(GetMonitorContentAdditional(format)).TrEnd();
            return writer.ToString();
        }

        #endregion

        /// <summary>
        /// One time slice of the page up to document-complete, with the groups whose requests were
        /// loading in it. A slice shared by n groups gives each 1/n of its length.
        /// </summary>
        public class ImpactData
        {
            private const int MaxSlices = 1000;
            private const int MaxTimeMSec = 600000;
            private readonly List<BaseZoneData> _listZones = new List<BaseZoneData>();

            public ImpactData(int startMSec, int endMSec)
            {
                StartMSec = startMSec;
                EndMSec = endMSec;
            }

            public int StartMSec { get; }
            public int EndMSec { get; }
            public int CountZones => _listZones.Count;

            public void Add(BaseZoneData zone)
            {
                // A group is listed once per slice even when several of its requests overlap it,
                // so CountZones counts groups, not requests.
                if (!_listZones.Contains(zone)) _listZones.Add(zone);
            }

            /// <summary>Slices from 0 to the document-complete time, which is capped to 10 minutes.</summary>
            public static IList<ImpactData> CreateImpactData(ref int docCompleteTimeMSec)
            {
                // The clamped value is written back through ref, so the caller goes on with the
                // same 0–600000 ms time the slices cover.
                docCompleteTimeMSec = Math.Max(0, Math.Min(MaxTimeMSec, docCompleteTimeMSec));
                var list = new List<ImpactData>();
                // Slice width is the capped time divided by MaxSlices, rounded up and at least 1
                // ms, so there are never more than 1000 slices. Example: 2500 ms gives width 3 and
                // 834 slices, the last one 2499–2500; 600000 ms gives width 600 and 1000 slices; 0
                // ms gives no slices.
                int width = Math.Max(1, (docCompleteTimeMSec + MaxSlices - 1) / MaxSlices);
                for (int start = 0; start < docCompleteTimeMSec; start += width)
                {
                    list.Add(new ImpactData(start, Math.Min(docCompleteTimeMSec, start + width)));
                }
                return list;
            }

            /// <summary>Gives each group its share of every slice it was loading in.</summary>
            public static void FinalizeImpactData(IList<ImpactData> impacts)
            {
                var shares = new Dictionary<BaseZoneData, double>();
                foreach (ImpactData slice in impacts)
                {
                    int count = slice.CountZones;
                    foreach (BaseZoneData zone in slice._listZones)
                    {
                        shares.TryGetValue(zone, out double share);
                        // Each group gets the slice length divided by the number of distinct
                        // groups in it. Example: a 3 ms slice shared by 2 groups adds 1.5 ms to
                        // each. count is at least 1 here, since the loop only runs over groups in
                        // the slice.
                        shares[zone] = share + (double)(slice.EndMSec - slice.StartMSec) / count;
                    }
                }
                foreach (var pair in shares)
                {
                    // Shares are rounded once per group after summing, so the groups' rounded
                    // totals can differ from the document-complete time by a few milliseconds. The
                    // share is added to any value already set, with null counting as 0.
                    pair.Key.ImpactTimeMSec = (pair.Key.ImpactTimeMSec ?? 0) + (int)Math.Round(pair.Value);
                }
            }

            /// <summary>Wire time: slices with any request loading; client time: the rest.</summary>
            public static void FinalizeWireClientTimings(IList<ImpactData> impacts, ref int wireTimeMSec, ref int clientTimeMSec)
            {
                wireTimeMSec = 0;
                clientTimeMSec = 0;
                foreach (ImpactData slice in impacts)
                {
                    // Every slice goes to exactly one side, so wire plus client time equals the
                    // capped document-complete time.
                    if (0 < slice.CountZones) wireTimeMSec += slice.EndMSec - slice.StartMSec;
                    else clientTimeMSec += slice.EndMSec - slice.StartMSec;
                }
            }
        }
    }
}
