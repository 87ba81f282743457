/*
 * Accumulates, per stack-map service id, a record count, a failure count, a summed time in
 * milliseconds and per-metric error tallies, and turns them into report metric values and grouping
 * keys. Two static entry points fill a caller's dictionary keyed by service id:
 * AggregateFromWaterfalls groups page and object waterfall metrics by non-primary service and,
 * when asked, builds fresh entries for primary services from the emulated raw data, while
 * AggregateFromDnsTraceWaterfall walks DNS trace levels and recurses into CNAME traces.
 * AggregateMeasurement and GetMetricValue then read those counters per metric type, and
 * GetDimensionKey supplies service, layer or raw-data keys.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    #region Namespaces
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Hawk.Common.BackEndDataObjects.Common;
    using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
    using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
    using MivoRia.Hawk.Common.BackEndDataObjects.Scheduler;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using ProtoBuf;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    #endregion

    /// <summary>
    /// The ProtoMember numbers 1 to 5 identify each property on the protobuf wire, so changing a
    /// number stops data written under the old number from being read into that property.
    /// </summary>
    [ProtoContract]
    [CPDataContract(AllowSchemaGeneration = false, ProtoContractContext = "Internal")]
    public class StackMapServiceData : BaseVersionedDataAutoMember, IEquatable<StackMapServiceData>, IReportAggregationResultsData, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered
    {
        /// <summary>
        /// The CurrentVersion override below returns the literal 3 rather than this constant, so
        /// the two must be changed together.
        /// </summary>
        public const byte CurrentVersionValue = 3;

        /// <summary>
        /// Held as a short; in an unchecked context, additions past 32767, including the cast of a
        /// list count, wrap to negative values.
        /// </summary>
        [MivoRia.Common.Core.IO.AutoMember]
        [ProtoMember(1)]
        public short CountRecords { get; set; }

        /// <summary>
        /// Every aggregation path here raises CountRecords by at least as much as it raises this,
        /// so the ratios computed from the two stay between 0 and 1.
        /// </summary>
        [MivoRia.Common.Core.IO.AutoMember]
        [ProtoMember(2)]
        public short CountRecordFailures { get; set; }

        [MivoRia.Common.Core.IO.AutoMember]
        [ProtoMember(3)]
        public int StackMapServiceId { get; set; }

        /// <summary>
        /// A running sum over all aggregated records rather than an average; Stackmap_AverageRTT
        /// reports it unchanged.
        /// </summary>
        [MivoRia.Common.Core.IO.AutoMember]
        [ProtoMember(4)]
        public int StartToEndTimeMsec { get; set; }

        /// <summary>
        /// Filled only by AddToDictionaryMetricTypeToPageViews and stays null until the first error
        /// whose type has a mapped metric.
        /// </summary>
        [MivoRia.Common.Core.IO.AutoMember]
        [ProtoMember(5)]
        public Dictionary<AvailablePartitionTestReportMetricType, short> DictionaryMetricTypeToPageViews { get; set; }

        #region Overrides
        public override bool SerializeUsingProtobuf => true;

        public override byte CurrentVersion => 3;
        #endregion

        #region IReportDimensionRegistered Implementation
        /// <summary>
        /// Both registration lists are null for this type.
        /// </summary>
        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics => null;

        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions => null;
        #endregion

        #region Dictionaries Initialization
        /// <summary>
        /// Maps nine synthetic error types to the metric that counts them; any error type missing
        /// here, None included, is never tallied into DictionaryMetricTypeToPageViews.
        /// </summary>
        public static readonly Dictionary<AvailableSyntheticErrorType, AvailablePartitionTestReportMetricType> DictionaryErrorTypeToMetricUsed = new Dictionary<AvailableSyntheticErrorType, AvailablePartitionTestReportMetricType>()
        {
            {AvailableSyntheticErrorType.RequestHostSystemError, AvailablePartitionTestReportMetricType.SystemRequestFailures_WebPageAndObject},
            {AvailableSyntheticErrorType.RequestLengthDisconnected, AvailablePartitionTestReportMetricType.AbortedRequestsPercentage_WebPageAndObject},
            {AvailableSyntheticErrorType.RequestTimedOut, AvailablePartitionTestReportMetricType.TimedoutRequestsPercentage_WebPageAndObject},
            {AvailableSyntheticErrorType.ObjectError_StatusError, AvailablePartitionTestReportMetricType.ErrorPageAndObjectRequestsPercentage},
            {AvailableSyntheticErrorType.ObjectError_ContentQualityTestFailed, AvailablePartitionTestReportMetricType.ContentQualityFailuresPercentage_WebPageAndObject},
            {AvailableSyntheticErrorType.ObjectError_CertificateVerificationFailed, AvailablePartitionTestReportMetricType.CertificateFailuresPercentage_WebPageAndObject},
            {AvailableSyntheticErrorType.ObjectError_DomainError, AvailablePartitionTestReportMetricType.DomainErrorPageAndObjectPercentage},
            {AvailableSyntheticErrorType.ObjectError_URLNotFound, AvailablePartitionTestReportMetricType.ObjectsNotFoundFromStackmapServicePercentage},
            {AvailableSyntheticErrorType.ObjectError_ConnectionFailed, AvailablePartitionTestReportMetricType.ConnectionFailuresPercentage_WebPageAndObject}
        };
        /// <summary>
        /// Reverse of the map above; ToDictionary throws on duplicate keys, so giving two error
        /// types the same metric would fail when the type is first initialized.
        /// </summary>
        public static readonly Dictionary<AvailablePartitionTestReportMetricType, AvailableSyntheticErrorType> DictionaryMetricUsedToErrorType = DictionaryErrorTypeToMetricUsed.ToDictionary(x => x.Value, x => x.Key);
        #endregion

        /// <summary>
        /// Forwards to RawData; with RawData null the getter returns null and the setter drops the
        /// value.
        /// </summary>
        public Results ResultsObject
        {
            get => RawData?.ResultsObject;
            set
            {
                if (RawData != null)
                    RawData.ResultsObject = value;
            }
        }

        /// <summary>
        /// Serves the Stackmap_PacketLoss and Stackmap_Latency metrics; GetMetricValue reads it
        /// only when it is a SyntheticNodePingRawData with a non-null Ping.
        /// </summary>
        public BaseSyntheticNodeRawData AdditionalMonitorRawData { get; set; }

        /// <summary>
        /// Source of ResultsObject, the unique test run key and the fallback dimension keys; none
        /// of the static aggregators set it.
        /// </summary>
        public BaseSyntheticNodeRawData RawData { get; set; }

        #region Ctors
        public StackMapServiceData()
        {
        }

        /// <summary>
        /// The counters, StackMapServiceId, the page-view dictionary and AdditionalMonitorRawData
        /// are copied. RawData starts at its default, and AdditionalMonitorRawData is shared by
        /// reference, not cloned.
        /// </summary>
        public StackMapServiceData(StackMapServiceData other)
        {
            CountRecords = other.CountRecords;
            CountRecordFailures = other.CountRecordFailures;
            StackMapServiceId = other.StackMapServiceId;
            StartToEndTimeMsec = other.StartToEndTimeMsec;
            // A new dictionary is built so later tallies on the copy leave the source's counts
            // untouched; a null source stays null.
            DictionaryMetricTypeToPageViews = other.DictionaryMetricTypeToPageViews == null ? null : new Dictionary<AvailablePartitionTestReportMetricType, short>(other.DictionaryMetricTypeToPageViews);
            AdditionalMonitorRawData = other.AdditionalMonitorRawData;
        }
        #endregion

        #region Static Members
        /// <summary>
        /// Steps run in a fixed order: secondary-service metrics are first grouped into
        /// dictionaryOpenCount, then primary entries are written, then each secondary group is
        /// merged into an existing or new entry. The dictionary is passed by ref because it is
        /// created here when null and something is added. Example: a page metric and two object
        /// metrics all naming non-primary service 7 give service 7 a list of three metrics, so its
        /// CountRecords grows by 3.
        /// </summary>
        public static void AggregateFromWaterfalls(ref Dictionary<int, StackMapServiceData> stackMapServiceDictionary, SyntheticNodeEmulatedTestResultsData emulatedData,
                                                    SyntheticNodeEmulatedRawData rawData, bool aggregatePrimary)
        {
            // Stays null until a metric reports a non-null service list.
            Dictionary<int, List<SyntheticNodeWaterfallMetric>> dictionaryOpenCount = null;

            if (emulatedData.PageMetric != null)
            {
                // The page metric itself counts as one request for each of its non-primary
                // services, alongside the object metrics below.
                AddToServicesDictionary(ref dictionaryOpenCount, emulatedData.PageMetric);
            }

            if (emulatedData.DictionaryDomainWaterfalls?.Count > 0)
            {
                foreach (TestWaterfall itemWaterfall in emulatedData.DictionaryDomainWaterfalls.Values)
                {
                    if (itemWaterfall.Count == 0)
                        continue;

                    foreach (TestWaterfallItem itemWaterfallItem in itemWaterfall.ListWaterfallItems)
                    {
                        // Waterfall items whose metric is not a SyntheticNodeWaterfallMetric are
                        // ignored.
                        if (itemWaterfallItem.BaseWaterfallMetric is SyntheticNodeWaterfallMetric itemMetric)
                        {
                            AddToServicesDictionary(ref dictionaryOpenCount, itemMetric);
                        }
                    }
                }
            }

            if (aggregatePrimary)
            {
                IEnumerable<int> listStackMapServices = emulatedData.PageMetric?.GetStackMapServices();
                if (listStackMapServices != null)
                {
                    foreach (int iStackMapServiceId in listStackMapServices)
                    {
                        // Only primary services are handled in this loop; AddToServicesDictionary
                        // skips primary ids, so the ids built here and those merged below never
                        // overlap.
                        if (FeederStackMapMappedServiceJob.IsStackMapPrimaryService(iStackMapServiceId) == false)
                            continue;

                        StackMapServiceData itemAddedOrUpdatedServiceData = new StackMapServiceData { StackMapServiceId = iStackMapServiceId };

                        stackMapServiceDictionary = stackMapServiceDictionary ?? new Dictionary<int, StackMapServiceData>();
                        // Assigning by key replaces any entry already stored for this primary id,
                        // so earlier counts for it in the caller's dictionary are discarded rather
                        // than added to.
                        stackMapServiceDictionary[iStackMapServiceId] = itemAddedOrUpdatedServiceData;

                        if (emulatedData.PageMetric != null)
                        {
                            itemAddedOrUpdatedServiceData.AggregatePrimaryServiceMetrics(emulatedData.PageMetric, rawData);
                        }
                    }
                }
            }

            if (dictionaryOpenCount != null)
            {
                foreach (KeyValuePair<int, List<SyntheticNodeWaterfallMetric>> itemKeyValuePair in dictionaryOpenCount)
                {
                    int stackMapServiceId = itemKeyValuePair.Key;

                    stackMapServiceDictionary = stackMapServiceDictionary ?? new Dictionary<int, StackMapServiceData>();

                    StackMapServiceData itemSyntheticNodeServiceData;

                    // An entry left by an earlier call is reused, so secondary counts accumulate
                    // across calls into the same dictionary.
                    if (stackMapServiceDictionary.TryGetValue(stackMapServiceId, out itemSyntheticNodeServiceData) == false)
                    {
                        itemSyntheticNodeServiceData = new StackMapServiceData { StackMapServiceId = stackMapServiceId };
                        stackMapServiceDictionary[stackMapServiceId] = itemSyntheticNodeServiceData;
                    }

                    itemSyntheticNodeServiceData.AggregateSecondaryServicesMetrics(itemKeyValuePair.Value);
                }
            }
        }

        /// <summary>
        /// Appends the metric to the list of every non-primary service it names; one metric can sit
        /// under several ids, and an id listed twice by GetStackMapServices adds it twice. A null
        /// service list leaves the dictionary as it was, possibly still null.
        /// </summary>
        private static void AddToServicesDictionary(ref Dictionary<int, List<SyntheticNodeWaterfallMetric>> dictionary, SyntheticNodeWaterfallMetric page)
        {
            IEnumerable<int> stackmapServices = page.GetStackMapServices();
            if (stackmapServices == null)
                return;

            if (dictionary == null)
            {
                dictionary = new Dictionary<int, List<SyntheticNodeWaterfallMetric>>();
            }

            foreach (int iStackmapService in stackmapServices)
            {
                if (FeederStackMapMappedServiceJob.IsStackMapPrimaryService(iStackmapService))
                    continue;

                List<SyntheticNodeWaterfallMetric> itemList;
                if (dictionary.TryGetValue(iStackmapService, out itemList) == false)
                {
                    itemList = new List<SyntheticNodeWaterfallMetric>();
                    dictionary[iStackmapService] = itemList;
                }

                itemList.Add(page);
            }
        }

        /// <summary>
        /// Each stats entry adds one record and its lookup time to every service in its set, and a
        /// failure too when the entry sits on the trace's last level and the trace's ErrorCode is
        /// not Success. Example: a trace that failed, with one level whose stats name service 4 and
        /// a 30 ms lookup, gives service 4 one record, 30 ms and one failure. The dictionary is
        /// created even if nothing is added.
        /// </summary>
        public static void AggregateFromDnsTraceWaterfall(ref Dictionary<int, StackMapServiceData> dictionaryStackmapServiceData, DnsTraceData dnsTraceData)
        {
            if (dictionaryStackmapServiceData == null)
            {
                dictionaryStackmapServiceData = new Dictionary<int, StackMapServiceData>();
            }

            // CountLevels bounds the loop, so ListLevels must hold at least that many levels.
            int countLevels = dnsTraceData.CountLevels;

            for (int iLevelIndex = 0; iLevelIndex < countLevels; iLevelIndex++)
            {
                DnsTraceDataLevel itemLevel = dnsTraceData.ListLevels[iLevelIndex];
                // This continue also skips the level's CNAME trace, so a nested trace on a level
                // with no groups is never aggregated.
                if (itemLevel.CountGroups == 0)
                    continue;

                bool isLastLevel = iLevelIndex == countLevels - 1;
                foreach (DnsTraceDataLevelGroup itemGroup in itemLevel.ListGroups)
                {
                    if (itemGroup.CountStats == 0)
                        continue;

                    foreach (DnsTraceDataLevelGroupStats itemStats in itemGroup.ListStats)
                    {
                        HashSet<int> setStackmapServices = itemStats.SetStackMapServicesUsed;
                        if (setStackmapServices == null || setStackmapServices.Count == 0)
                            continue;

                        int iLookupTimeMSec = itemStats.LookupTimeMSec;
                        // The error code belongs to the whole trace but is charged only to
                        // services seen on the last level; earlier levels count as successes.
                        bool error = isLastLevel && dnsTraceData.ErrorCode != DnsTraceDataErrorCode.Success;

                        foreach (int iStackmapServiceId in setStackmapServices)
                        {
                            // Ids first seen here get a new entry; existing entries, including
                            // ones filled by AggregateFromWaterfalls, keep accumulating.
                            if (dictionaryStackmapServiceData.ContainsKey(iStackmapServiceId) == false)
                            {
                                dictionaryStackmapServiceData[iStackmapServiceId] = new StackMapServiceData { StackMapServiceId = iStackmapServiceId };
                            }

                            dictionaryStackmapServiceData[iStackmapServiceId].CountRecords++;
                            dictionaryStackmapServiceData[iStackmapServiceId].StartToEndTimeMsec += iLookupTimeMSec;

                            if (error)
                            {
                                dictionaryStackmapServiceData[iStackmapServiceId].CountRecordFailures++;
                            }
                        }
                    }
                }

                if (itemLevel.CNameDnsTrace != null)
                {
                    // The CNAME trace is aggregated into the same dictionary, with its own last
                    // level and its own ErrorCode deciding failures.
                    AggregateFromDnsTraceWaterfall(ref dictionaryStackmapServiceData, itemLevel.CNameDnsTrace);
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Every metric counts as a record, but only final metrics that are errors and are neither
        /// cancelled nor object-content system errors count as failures. Example: three metrics,
        /// one cancelled error and one plain status error, add 3 records and 1 failure. The time
        /// sum is taken from the original list, not from the final metrics.
        /// </summary>
        private void AggregateSecondaryServicesMetrics(List<SyntheticNodeWaterfallMetric> listMetrics)
        {
            CountRecords += (short)listMetrics.Count;

            foreach (SyntheticNodeWaterfallMetric itemMetric in listMetrics)
            {
                SyntheticNodeWaterfallMetric itemFinalMetric = itemMetric.GetFinalMetric();

                if (itemFinalMetric.IsError == true &&
                    itemFinalMetric.IsCancelledError == false &&
                    itemFinalMetric.IsObjectContentSystemError == false &&
                    itemFinalMetric.IsObjectContentSystemErrorRequest == false)
                {
                    CountRecordFailures++;
                }
            }

            StartToEndTimeMsec += BaseZoneData.GetStartToEndTimeMsec(listMetrics);
        }

        /// <summary>
        /// Each call adds one record, plus one failure when the page was unavailable; the time
        /// added comes from rawData.TotalTimeMSec.
        /// </summary>
        private void AggregatePrimaryServiceMetrics(SyntheticNodeWaterfallMetric pageMetric, SyntheticNodeEmulatedRawData rawData)
        {
            bool available = rawData.IsPageAvailable;

            CountRecords++;

            if (available == false)
            {
                CountRecordFailures++;
            }

            // An available page maps to None, so its ErrorType is never tallied even if rawData
            // carries one.
            AvailableSyntheticErrorType iErrorType = available ? AvailableSyntheticErrorType.None : rawData.ErrorType;
            if (iErrorType != AvailableSyntheticErrorType.None)
            {
                AddToDictionaryMetricTypeToPageViews(iErrorType);
            }

            StartToEndTimeMsec += rawData.TotalTimeMSec;
        }

        private void AddToDictionaryMetricTypeToPageViews(AvailableSyntheticErrorType errorType)
        {
            AvailablePartitionTestReportMetricType metricType;
            // Unmapped error types change nothing, and the dictionary is created only when a
            // mapped type is seen.
            if (DictionaryErrorTypeToMetricUsed.TryGetValue(errorType, out metricType))
            {
                DictionaryMetricTypeToPageViews = DictionaryMetricTypeToPageViews ?? new Dictionary<AvailablePartitionTestReportMetricType, short>();

                short currentValue;
                // When the key is absent TryGetValue leaves currentValue at 0, so the first hit
                // stores 1.
                DictionaryMetricTypeToPageViews.TryGetValue(metricType, out currentValue);
                DictionaryMetricTypeToPageViews[metricType] = ++currentValue;
            }
        }
        #endregion

        #region IEquatable<StackMapServiceData> Implementation
        public bool Equals(StackMapServiceData other)
        {
            // RawData and AdditionalMonitorRawData carry no AutoMember attribute, unlike the five
            // counter properties.
            return ObjectUtility.AutoMemberEquals(this, other);
        }
        #endregion

        #region IReportAggregationResultsData Implementation
        /// <summary>
        /// Returns false for metric types not listed and for the ratio metrics when CountRecords is
        /// 0. Example: 10 records with 2 failures give ActualPageAvailability 8 of 10 and ErrorRate
        /// 2 of 10; SystemError_Uptime gives 10 of 10 when the SLA is purged and 8 of 10 otherwise.
        /// </summary>
        public bool AggregateMeasurement(IMeasurement measurement,
                                         AvailablePartitionTestReportMetricType metricType,
                                         ReportAggregationHelperData helperData)
        {
            bool result = false;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.SystemError_Uptime:
                    // The zero check keeps every ratio away from a zero denominator.
                    if (CountRecords > 0)
                    {
                        if (helperData.IsSLAPurged)
                        {
                            result = BaseSyntheticNodeRawData.AggregatePercentageMeasurement(measurement, CountRecords, CountRecords);
                        }
                        else
                        {
                            result = BaseSyntheticNodeRawData.AggregatePercentageMeasurement(measurement, CountRecords - CountRecordFailures, CountRecords);
                        }
                    }
                    break;

                case AvailablePartitionTestReportMetricType.ActualPageAvailability:
                    if (CountRecords > 0)
                    {
                        result = BaseSyntheticNodeRawData.AggregatePercentageMeasurement(measurement, CountRecords - CountRecordFailures, CountRecords);
                    }
                    break;

                case AvailablePartitionTestReportMetricType.ErrorRate:
                    if (CountRecords > 0)
                    {
                        result = BaseSyntheticNodeRawData.AggregatePercentageMeasurement(measurement, CountRecordFailures, CountRecords);
                    }
                    break;

                case AvailablePartitionTestReportMetricType.Error_Count:
                    result = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, (int?)CountRecordFailures);
                    break;

                case AvailablePartitionTestReportMetricType.NumberOfTransactions:
                    result = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, (int?)CountRecords);
                    break;

                case AvailablePartitionTestReportMetricType.Transaction_Count:
                    // Counts one transaction per service entry whatever its record count.
                    result = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, true);
                    break;

                case AvailablePartitionTestReportMetricType.TransactionFailures_Count:
                case AvailablePartitionTestReportMetricType.TransasctionSystemFailures_Count:
                    result = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, CountRecordFailures > 0);
                    break;

                case AvailablePartitionTestReportMetricType.SystemRequestFailures_WebPageAndObject:
                case AvailablePartitionTestReportMetricType.TimedoutRequestsPercentage_WebPageAndObject:
                case AvailablePartitionTestReportMetricType.AbortedRequestsPercentage_WebPageAndObject:
                case AvailablePartitionTestReportMetricType.ErrorPageAndObjectRequestsPercentage:
                case AvailablePartitionTestReportMetricType.ObjectsNotFoundFromStackmapServicePercentage:
                case AvailablePartitionTestReportMetricType.CertificateFailuresPercentage_WebPageAndObject:
                case AvailablePartitionTestReportMetricType.ContentQualityFailuresPercentage_WebPageAndObject:
                case AvailablePartitionTestReportMetricType.DomainErrorPageAndObjectPercentage:
                case AvailablePartitionTestReportMetricType.ConnectionFailuresPercentage_WebPageAndObject:
                    // These nine cases are the values of DictionaryErrorTypeToMetricUsed; each
                    // increments only when this service tallied at least one page view for that
                    // metric.
                    result = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, GetPageViewsWithErrors(metricType) > 0);
                    break;

                case AvailablePartitionTestReportMetricType.Stackmap_Uptime:
                    // Depends only on the SLA purge flag, not on this service's counters.
                    result = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, helperData.IsSLAPurged);
                    break;

                case AvailablePartitionTestReportMetricType.Stackmap_PacketLoss:
                case AvailablePartitionTestReportMetricType.Stackmap_Latency:
                    // Left false when no additional monitor data is attached.
                    if (AdditionalMonitorRawData != null)
                    {
                        result = AdditionalMonitorRawData.AggregateMeasurement(measurement, metricType, helperData);
                    }
                    break;

                case AvailablePartitionTestReportMetricType.Stackmap_AverageRTT:
                    // Aggregates the summed time, so averaging across measurements happens in the
                    // measurement, not here; this case always reports success.
                    measurement.Aggregate((long)StartToEndTimeMsec);
                    result = true;
                    break;

                case AvailablePartitionTestReportMetricType.UniqueTestRuns_Count:
                    // The unique key is null when RawData or its MonitorRawData is missing, and
                    // helperData decides how to count it.
                    result = helperData.AggregateUniqueTestRuns(measurement, RawData?.MonitorRawData?.GetUniqueKeyObject());
                    break;
            }

            return result;
        }

        /// <summary>
        /// Gives one value per metric type, with ratios as fractions from 0 to 1 instead of
        /// measurement aggregation; the result is null for unlisted types and for ratios when
        /// CountRecords is 0. Example: 10 records and 2 failures give ErrorRate 0.2, and
        /// SystemError_Uptime 1.0 when purged and 0.8 otherwise.
        /// </summary>
        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? result = default(double?);

            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.SystemError_Uptime:
                    if (CountRecords > 0)
                    {
                        result = (double)(CountRecords - (helperData.IsSLAPurged ? 0 : CountRecordFailures)) / (double)CountRecords;
                    }
                    break;

                case AvailablePartitionTestReportMetricType.ActualPageAvailability:
                    if (CountRecords > 0)
                    {
                        result = (double)(CountRecords - CountRecordFailures) / (double)CountRecords;
                    }
                    break;

                case AvailablePartitionTestReportMetricType.ErrorRate:
                    if (CountRecords > 0)
                    {
                        result = (double)CountRecordFailures / (double)CountRecords;
                    }
                    break;

                case AvailablePartitionTestReportMetricType.Error_Count:
                    result = CountRecordFailures;
                    break;

                case AvailablePartitionTestReportMetricType.NumberOfTransactions:
                    result = CountRecords;
                    break;

                case AvailablePartitionTestReportMetricType.Transaction_Count:
                // UniqueTestRuns_Count is a plain 1 here, while AggregateMeasurement hands the key
                // to helperData.
                case AvailablePartitionTestReportMetricType.UniqueTestRuns_Count:
                    result = 1;
                    break;

                case AvailablePartitionTestReportMetricType.TransactionFailures_Count:
                case AvailablePartitionTestReportMetricType.TransasctionSystemFailures_Count:
                    result = CountRecordFailures > 0 ? 1 : 0;
                    break;

                case AvailablePartitionTestReportMetricType.Stackmap_Uptime:
                    result = helperData.IsSLAPurged ? 1 : 0;
                    break;

                case AvailablePartitionTestReportMetricType.SystemRequestFailures_WebPageAndObject:
                case AvailablePartitionTestReportMetricType.TimedoutRequestsPercentage_WebPageAndObject:
                case AvailablePartitionTestReportMetricType.AbortedRequestsPercentage_WebPageAndObject:
                case AvailablePartitionTestReportMetricType.ErrorPageAndObjectRequestsPercentage:
                case AvailablePartitionTestReportMetricType.ObjectsNotFoundFromStackmapServicePercentage:
                case AvailablePartitionTestReportMetricType.CertificateFailuresPercentage_WebPageAndObject:
                case AvailablePartitionTestReportMetricType.ContentQualityFailuresPercentage_WebPageAndObject:
                case AvailablePartitionTestReportMetricType.DomainErrorPageAndObjectPercentage:
                case AvailablePartitionTestReportMetricType.ConnectionFailuresPercentage_WebPageAndObject:
                    // Returns the raw tally stored for that metric, 0 when none was recorded.
                    result = GetPageViewsWithErrors(metricType);
                    break;

                case AvailablePartitionTestReportMetricType.Stackmap_PacketLoss:
                    if (AdditionalMonitorRawData != null)
                    {
                        // Monitor data of any other type leaves the result null.
                        if (AdditionalMonitorRawData is SyntheticNodePingRawData monitorData && monitorData.Ping != null)
                        {
                            result = monitorData.Ping.PacketLossPct;
                        }
                    }
                    break;

                case AvailablePartitionTestReportMetricType.Stackmap_Latency:
                    if (AdditionalMonitorRawData != null)
                    {
                        if (AdditionalMonitorRawData is SyntheticNodePingRawData monitorData && monitorData.Ping != null)
                        {
                            result = monitorData.Ping.RoundTripTimeMSecAvgDouble;
                        }
                    }
                    break;

                case AvailablePartitionTestReportMetricType.Stackmap_AverageRTT:
                    // The summed time, as stored, with no division by CountRecords.
                    result = StartToEndTimeMsec;
                    break;
            }

            return result;
        }
        #endregion

        #region IReportDimensionData Implementation
        /// <summary>
        /// Service id and layer are answered here; every other filter type is forwarded to RawData,
        /// giving null when RawData is null.
        /// </summary>
        public virtual object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.StackMapLayer:
                    return GetLayerId();

                case AvailableLightCustomReportNonDateKey.StackMapServiceId:
                    return StackMapServiceId;

                default:
                    return RawData?.GetDimensionKey(filter, delGenerateObject);
            }
        }
        #endregion

        #region Public Methods
        public int? GetLayerId()
        {
            // Null when the job Instance is null or the entry it returns for this id is null.
            return FeederStackMapMappedServiceJob.Instance?[StackMapServiceId]?.LayerId;
        }
        #endregion

        /// <summary>
        /// Returns 0 when the dictionary is null, because the null-conditional call is skipped, or
        /// when the metric is absent, because TryGetValue resets result to 0.
        /// </summary>
        private short GetPageViewsWithErrors(AvailablePartitionTestReportMetricType metricType)
        {
            short result = 0;
            DictionaryMetricTypeToPageViews?.TryGetValue(metricType, out result);
            return result;
        }
    }
}
