/*
 * Accumulates, per service id, counts of records and failures, summed elapsed milliseconds and
 * page views per error type for synthetic test results, then answers report aggregation queries
 * from those counters. The static Aggregate methods take either an emulated page result (its page
 * metric plus domain waterfall items) or a DNS trace. They create or update one instance per
 * service id in a caller-owned dictionary passed by ref, creating that dictionary when it is null.
 * Report code then calls AggregateMeasurement, GetMetricValue and GetDimensionKey on each
 * instance, which read the counters and defer to the attached raw data for other dimension keys
 * and for the jitter metrics.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Data.Entity;
using ProtoBuf;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Monitor;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Report;
using MivoRia.Hawk.Common.BackEndDataObjects.WhatIf;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [CPDataContract(ProtoContractContext = ProtoContractContext.Internal, AllowSchemaGeneration = false)]
    [ProtoContract]
    public class StackMapServiceData : BaseVersionedDataAutoMember, IEquatable<StackMapServiceData>, IReportAggregationResultsData
    {
        /// <summary>
        /// Returned by the CurrentVersion override below as the version of this versioned data
        /// object.
        /// </summary>
        public const byte CurrentVersionValue = 3;

        #region Aggregation
        /// <summary>
        /// Maps an error type to the page-view metric that counts it; error types missing here,
        /// Success among them, are never counted in DictionaryMetricTypeToPageViews.
        /// </summary>
        public static readonly Dictionary<AvailableSyntheticErrorType, AvailablePartitionTestReportMetricType> DictionaryErrorTypeToMetricUsed;
        /// <summary>
        /// Reverse of the map above, built in the static constructor.
        /// </summary>
        public static readonly Dictionary<AvailablePartitionTestReportMetricType, AvailableSyntheticErrorType> DictionaryMetricUsedToErrorType;
        #endregion

        static StackMapServiceData()
        {
            DictionaryErrorTypeToMetricUsed = new Dictionary<AvailableSyntheticErrorType, AvailablePartitionTestReportMetricType>()
            {
                {AvailableSyntheticErrorType.Authentication , AvailablePartitionTestReportMetricType.PageViewsWithUserAuthentication},
                {AvailableSyntheticErrorType.Partial_Content , AvailablePartitionTestReportMetricType.PageViewsWithPartialContent},
                {AvailableSyntheticErrorType.Page_Request_Error , AvailablePartitionTestReportMetricType.PageViewsWithPageRequestErrors},
                {AvailableSyntheticErrorType.Stale , AvailablePartitionTestReportMetricType.MetricForbidden329},
                {AvailableSyntheticErrorType.Test_Object_Response_Error , AvailablePartitionTestReportMetricType.MetricForbidden335},
                {AvailableSyntheticErrorType.Connection , AvailablePartitionTestReportMetricType.PageViewsWithConnectionErrors},
                {AvailableSyntheticErrorType.Server , AvailablePartitionTestReportMetricType.PageViewsWithServerErrors},
                {AvailableSyntheticErrorType.Redirects , AvailablePartitionTestReportMetricType.PageViewsWithRedirectErrors},
                {AvailableSyntheticErrorType.No_Screen_Paint , AvailablePartitionTestReportMetricType.MetricForbidden334},
            };
            // ToDictionary throws on a duplicate key, so every metric value in the forward map
            // must be distinct; mapping two error types to one metric would make type
            // initialization fail.
            DictionaryMetricUsedToErrorType = DictionaryErrorTypeToMetricUsed.ToDictionary(x => x.Value, x => x.Key);
        }

        #region Entity
        [AutoMember]
        [ProtoMember(1)]
        public short CountRecords { get; set; }

        [AutoMember]
        [ProtoMember(2)]
        public short CountRecordFailures { get; set; }

        [AutoMember]
        [ProtoMember(3)]
        public int StackMapServiceId { get; set; }

        [AutoMember]
        [ProtoMember(4)]
        public int StartToEndTimeMsec { get; set; }

        /// <summary>
        /// Holds page-view counts keyed by the metric that DictionaryErrorTypeToMetricUsed assigns
        /// to each failing page's error type. It stays null until the first mapped error is
        /// recorded.
        /// </summary>
        [AutoMember]
        [ProtoMember(5)]
        public Dictionary<AvailablePartitionTestReportMetricType, short> DictionaryMetricTypeToPageViews { get; set; }

        /// <summary>
        /// Makes this versioned object serialize through protobuf using the ProtoMember numbers
        /// above.
        /// </summary>
        public override bool SerializeUsingProtobuf { get { return true; } }
        public override byte CurrentVersion { get { return CurrentVersionValue; } }
        #endregion

        /// <summary>
        /// Both registration lists return null on every call.
        /// </summary>
        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics => null;
        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions => null;

        /// <summary>
        /// Reads and writes pass through to RawData; when RawData is null the getter yields null
        /// and the setter discards the value.
        /// </summary>
        public Results ResultsObject
        {
            get { return RawData?.ResultsObject; }
            set
            {
                if (RawData != null)
                    RawData.ResultsObject = value;
            }
        }

        /// <summary>
        /// Supplies the FullJitter and PositiveJitter values. Unlike the entity members it has no
        /// AutoMember or ProtoMember attribute.
        /// </summary>
        public BaseSyntheticNodeRawData AdditionalMonitorRawData { get; set; }

        /// <summary>
        /// Used for ResultsObject and for dimension keys not answered here; like
        /// AdditionalMonitorRawData it has no AutoMember or ProtoMember attribute.
        /// </summary>
        public BaseSyntheticNodeRawData RawData { get; set; }

        public StackMapServiceData() { }

        /// <summary>
        /// Copies the counters and gives the page-view dictionary its own copy, so later increments
        /// on either object do not affect the other. RawData is left unset.
        /// </summary>
        public StackMapServiceData(StackMapServiceData other)
        {
            CountRecords = other.CountRecords;
            CountRecordFailures = other.CountRecordFailures;
            StackMapServiceId = other.StackMapServiceId;
            StartToEndTimeMsec = other.StartToEndTimeMsec;
            DictionaryMetricTypeToPageViews = other.DictionaryMetricTypeToPageViews == null ? null : new Dictionary<AvailablePartitionTestReportMetricType, short>(other.DictionaryMetricTypeToPageViews);
            // The raw data reference is shared between the two objects, not copied.
            AdditionalMonitorRawData = other.AdditionalMonitorRawData;
        }

        /// <summary>
        /// Services for the secondary pass are gathered from the page metric and from every
        /// waterfall item holding a SyntheticNodeWaterfallMetric. Primary services come only from
        /// the page metric, and only when aggregatePrimary is set. If neither pass finds a service,
        /// the caller's dictionary is left as it was, possibly null.
        /// </summary>
        public static void AggregateFromWaterfalls(ref Dictionary<int, StackMapServiceData> stackMapServiceDictionary, SyntheticNodeEmulatedTestResultsData emulatedData, SyntheticNodeEmulatedRawData rawData, bool aggregatePrimary)
        {
            // Maps service id to the waterfall metrics that reference it. It stays null when no
            // secondary service is found.
            Dictionary<int, List<SyntheticNodeWaterfallMetric>> dictionarySecondary = null;

            if (emulatedData.PageMetric != null)
                AddToServicesDictionary(ref dictionarySecondary, emulatedData.PageMetric);

            // Null-conditional Count is null when the dictionary is missing, and null > 0 is
            // false, so this covers both a null and an empty dictionary.
            if (emulatedData.DictionaryDomainWaterfalls?.Count > 0)
            {
                foreach (var waterfall in emulatedData.DictionaryDomainWaterfalls.Values)
                {
                    if (waterfall.Count == 0) continue;
                    foreach (var waterfallItem in waterfall.ListWaterfallItems)
                    {
                        // Items with any other metric type are skipped.
                        if (waterfallItem.BaseWaterfallMetric is SyntheticNodeWaterfallMetric wf)
                            AddToServicesDictionary(ref dictionarySecondary, wf);
                    }
                }
            }

            // Every primary service gets a fresh instance that replaces any existing entry for
            // that id, including one left by an earlier call on the same dictionary. Its counters
            // therefore reflect only this page.
            if (aggregatePrimary)
            {
                var listServices = emulatedData.PageMetric?.GetStackMapServices();
                if (listServices != null)
                {
                    foreach (var service in listServices)
                    {
                        // Secondary services are excluded here, mirroring AddToServicesDictionary,
                        // which excludes primary ones.
                        if (!FeederStackMapMappedServiceJob.IsStackMapPrimaryService(service))
                            continue;
                        var data = new StackMapServiceData() { StackMapServiceId = service };
                        stackMapServiceDictionary = stackMapServiceDictionary ?? new Dictionary<int, StackMapServiceData>();
                        stackMapServiceDictionary[service] = data;
                        if (emulatedData.PageMetric != null)
                        {
                            data.AggregatePrimaryServiceMetrics(emulatedData.PageMetric, rawData);
                        }
                    }
                }
            }

            // Secondary entries are reused when present, so repeated calls with the same
            // dictionary accumulate counts for those services.
            if (dictionarySecondary != null)
            {
                foreach (var pair in dictionarySecondary)
                {
                    var serviceId = pair.Key;
                    stackMapServiceDictionary = stackMapServiceDictionary ?? new Dictionary<int, StackMapServiceData>();
                    if (!stackMapServiceDictionary.TryGetValue(serviceId, out var data))
                    {
                        data = new StackMapServiceData() { StackMapServiceId = serviceId };
                        stackMapServiceDictionary[serviceId] = data;
                    }
                    // Adds one record per collected metric. For example, a service referenced by
                    // the page metric and two waterfall items gains three records.
                    data.AggregateSecondaryServicesMetrics(pair.Value);
                }
            }
        }

        /// <summary>
        /// Adds the given metric to the list of every non-primary service it references. A service
        /// listed twice for one metric gets that metric twice.
        /// </summary>
        private static void AddToServicesDictionary(ref Dictionary<int, List<SyntheticNodeWaterfallMetric>> dictionary, SyntheticNodeWaterfallMetric page)
        {
            var listServices = page.GetStackMapServices();
            if (listServices != null)
            {
                // The dictionary is created only once a metric reports a service list, even if
                // every service in it turns out to be primary.
                dictionary = dictionary ?? new Dictionary<int, List<SyntheticNodeWaterfallMetric>>();
                foreach (var service in listServices)
                {
                    if (FeederStackMapMappedServiceJob.IsStackMapPrimaryService(service))
                        continue;
                    if (!dictionary.TryGetValue(service, out var list))
                    {
                        list = new List<SyntheticNodeWaterfallMetric>();
                        dictionary[service] = list;
                    }
                    list.Add(page);
                }
            }
        }

        /// <summary>
        /// Walks every level, group and stats entry of the trace and adds one record per service
        /// used by each stats entry, summing that entry's lookup time. CNAME traces are handled
        /// recursively into the same dictionary.
        /// </summary>
        public static void AggregateFromDnsTraceWaterfall(ref Dictionary<int, StackMapServiceData> dictionaryStackmapServiceData, DnsTraceData dnsTraceData)
        {
            // Unlike AggregateFromWaterfalls, this creates the dictionary even when the trace adds
            // nothing.
            dictionaryStackmapServiceData = dictionaryStackmapServiceData ?? new Dictionary<int, StackMapServiceData>();
            var levelsCount = dnsTraceData.CountLevels;
            // Assumes ListLevels holds at least CountLevels entries, since it is indexed directly.
            for (int iLevel = 0; iLevel < levelsCount; iLevel++)
            {
                var level = dnsTraceData.ListLevels[iLevel];
                if (level.CountGroups == 0) continue;
                // Only lookups on the final level count as failures, and only when the trace's
                // ErrorCode is nonzero. In a recursive call, the nested trace's own last level and
                // ErrorCode apply.
                var isLastLevel = iLevel == levelsCount - 1;
                foreach (var group in level.ListGroups)
                {
                    if (group.CountStats == 0) continue;
                    foreach (var groupStats in group.ListStats)
                    {
                        var setServices = groupStats.SetStackMapServicesUsed;
                        // Stats entries with a null or empty service set are skipped.
                        if ((setServices?.Count ?? 0) == 0) continue;
                        var lookupTime = groupStats.LookupTimeMSec;
                        var isError = isLastLevel && dnsTraceData.ErrorCode != 0;
                        foreach (var serviceId in setServices)
                        {
                            if (!dictionaryStackmapServiceData.ContainsKey(serviceId))
                            {
                                dictionaryStackmapServiceData[serviceId] = new StackMapServiceData() { StackMapServiceId = serviceId };
                            }
                            // A service used by several stats entries is counted once per entry.
                            // For example, two entries with lookups of 12 and 30 ms give 2 records
                            // and 42 ms.
                            dictionaryStackmapServiceData[serviceId].CountRecords++;
                            dictionaryStackmapServiceData[serviceId].StartToEndTimeMsec += lookupTime;
                            if (isError)
                                dictionaryStackmapServiceData[serviceId].CountRecordFailures++;
                        }
                    }
                }
                if (level.CNameDnsTrace != null)
                    AggregateFromDnsTraceWaterfall(ref dictionaryStackmapServiceData, level.CNameDnsTrace);
            }
        }


        /// <summary>
        /// Equality compares the members marked AutoMember.
        /// </summary>
        public bool Equals(StackMapServiceData other) => this.AutoMemberEquals(other);

        /// <summary>
        /// Feeds one metric into the measurement and returns whether anything was aggregated.
        /// Metric types not handled below return false.
        /// </summary>
        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            bool result = false;
            switch(metricType)
            {
                // When the SLA is purged, failures are ignored. For example, 10 records with 3
                // failures give 10 of 10 when purged and 7 of 10 otherwise.
                case AvailablePartitionTestReportMetricType.AvailabilityAsAggregationResult:
                    if (CountRecords > 0)
                    {
                        // Both branches are skipped when CountRecords is zero, so an empty
                        // instance returns false.
                        if (helperData.IsSLAPurged)
                            result = BaseSyntheticNodeRawData.AggregatePercentageMeasurement(measurement, CountRecords, CountRecords);
                        else
                            result = BaseSyntheticNodeRawData.AggregatePercentageMeasurement(measurement, CountRecords - CountRecordFailures, CountRecords);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.PageAvailability:
                    if (CountRecords > 0)
                        result = BaseSyntheticNodeRawData.AggregatePercentageMeasurement(measurement, CountRecords - CountRecordFailures, CountRecords);
                    break;
                case AvailablePartitionTestReportMetricType.PageUnavailabilityPct:
                    if (CountRecords > 0)
                        result = BaseSyntheticNodeRawData.AggregatePercentageMeasurement(measurement, CountRecordFailures, CountRecords);
                    break;
                case AvailablePartitionTestReportMetricType.PageErrors:
                    result = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, CountRecordFailures);
                    break;
                case AvailablePartitionTestReportMetricType.PageViews:
                    result = BaseSyntheticNodeRawData.AggregateMeasurement(measurement, CountRecords);
                    break;
                // Each instance adds one data point here, whatever its counters.
                case AvailablePartitionTestReportMetricType.DataPointsWithoutErrors:
                    result = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, true);
                    break;
                // Counts the instance as a single data point when it has any failure, not once per
                // failure.
                case AvailablePartitionTestReportMetricType.DataPointUnavailable:
                case AvailablePartitionTestReportMetricType.IncorrectSLA:
                    result = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, CountRecordFailures > 0);
                    break;
                case AvailablePartitionTestReportMetricType.PageViewsWithUserAuthentication:
                case AvailablePartitionTestReportMetricType.PageViewsWithPartialContent:
                case AvailablePartitionTestReportMetricType.PageViewsWithPageRequestErrors:
                case AvailablePartitionTestReportMetricType.PageViewsWithConnectionErrors:
                case AvailablePartitionTestReportMetricType.PageViewsWithServerErrors:
                case AvailablePartitionTestReportMetricType.PageViewsWithRedirectErrors:
                case AvailablePartitionTestReportMetricType.MetricForbidden329:
                case AvailablePartitionTestReportMetricType.MetricForbidden334:
                case AvailablePartitionTestReportMetricType.MetricForbidden335:
                    // Counts one data point when the stored page views for this metric are above
                    // zero; metrics with no entry read as zero.
                    result = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, GetPageViewsWithErrors(metricType) > 0);
                    break;
                case AvailablePartitionTestReportMetricType.IncorrectSLAPercentageBreach:
                    result = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, helperData.IsSLAPurged);
                    break;
                // Delegated entirely to the attached monitor raw data. Without it, false is
                // returned.
                case AvailablePartitionTestReportMetricType.FullJitter:
                case AvailablePartitionTestReportMetricType.PositiveJitter:
                    if (AdditionalMonitorRawData != null)
                    {
                        result = AdditionalMonitorRawData.AggregateMeasurement(measurement, metricType, helperData);
                    }
                    break;
                // Passes the summed elapsed time straight to the measurement and always reports
                // success.
                case AvailablePartitionTestReportMetricType.TimeBetweenPage:
                    measurement.Aggregate(StartToEndTimeMsec);
                    result = true;
                    break;
                case AvailablePartitionTestReportMetricType.TimeBetweenPageDistributionZones:
                    // Delegates to the helper, which receives a null key when RawData or its
                    // monitor raw data is missing.
                    result = helperData.AggregateUniqueTestRuns(measurement, RawData?.MonitorRawData?.GetUniqueKeyObject());
                    break;
            }
            return result;
        }

        /// <summary>
        /// Returns the raw value of a metric for this instance, or null when it is undefined. That
        /// happens for unhandled metric types, for the ratio metrics when CountRecords is zero, and
        /// for the jitter metrics without ping raw data.
        /// </summary>
        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? result = null;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.AvailabilityAsAggregationResult:
                    if (CountRecords > 0)
                    {
                        // Ratios lie between 0 and 1. For example, 10 records with 3 failures give
                        // 0.7, or 1.0 when the SLA is purged.
                        result = (double)(CountRecords - (helperData.IsSLAPurged ? 0 : CountRecordFailures)) / CountRecords;
                    }
                    break;
                case AvailablePartitionTestReportMetricType.PageAvailability:
                    if (CountRecords > 0)
                        result = (double)(CountRecords - CountRecordFailures) / CountRecords;
                    break;
                case AvailablePartitionTestReportMetricType.PageUnavailabilityPct:
                    // For example, 3 failures out of 10 records give 0.3.
                    if (CountRecords > 0)
                        result = (double)CountRecordFailures / CountRecords;
                    break;
                case AvailablePartitionTestReportMetricType.PageErrors:
                    result = CountRecordFailures;
                    break;
                case AvailablePartitionTestReportMetricType.PageViews:
                    result = CountRecords;
                    break;
                case AvailablePartitionTestReportMetricType.DataPointsWithoutErrors:
                // These give a constant 1 per instance, matching the single data point each adds
                // in AggregateMeasurement.
                case AvailablePartitionTestReportMetricType.TimeBetweenPageDistributionZones:
                    result = 1;
                    break;
                case AvailablePartitionTestReportMetricType.DataPointUnavailable:
                case AvailablePartitionTestReportMetricType.IncorrectSLA:
                    // Flags presence of failures as 1 or 0; the count itself is not returned.
                    result = CountRecordFailures > 0 ? 1 : 0;
                    break;
                case AvailablePartitionTestReportMetricType.IncorrectSLAPercentageBreach:
                    result = helperData.IsSLAPurged ? 1 : 0;
                    break;
                case AvailablePartitionTestReportMetricType.PageViewsWithUserAuthentication:
                case AvailablePartitionTestReportMetricType.PageViewsWithPartialContent:
                case AvailablePartitionTestReportMetricType.PageViewsWithPageRequestErrors:
                case AvailablePartitionTestReportMetricType.PageViewsWithConnectionErrors:
                case AvailablePartitionTestReportMetricType.PageViewsWithServerErrors:
                case AvailablePartitionTestReportMetricType.PageViewsWithRedirectErrors:
                case AvailablePartitionTestReportMetricType.MetricForbidden329:
                case AvailablePartitionTestReportMetricType.MetricForbidden334:
                case AvailablePartitionTestReportMetricType.MetricForbidden335:
                    result = GetPageViewsWithErrors(metricType);
                    break;
                case AvailablePartitionTestReportMetricType.FullJitter:
                    // FullJitter reads the ping's PacketLossPct, and only when the additional raw
                    // data is ping data with a Ping value.
                    if (AdditionalMonitorRawData is SyntheticNodePingRawData pingRawData && pingRawData.Ping != null)
                    {
                        result = pingRawData.Ping.PacketLossPct;
                    }
                    break;
                // PositiveJitter reads the ping's average round-trip time under the same
                // conditions.
                case AvailablePartitionTestReportMetricType.PositiveJitter:
                    if (AdditionalMonitorRawData is SyntheticNodePingRawData pingRawData1 && pingRawData1.Ping != null)
                    {
                        result = pingRawData1.Ping.RoundTripTimeMSecAvgDouble;
                    }
                    break;
                case AvailablePartitionTestReportMetricType.TimeBetweenPage:
                    result = StartToEndTimeMsec;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Layer and service id keys are answered from this instance. Every other filter type goes
        /// to RawData and yields null when RawData is null.
        /// </summary>
        public virtual object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.LayerId:
                    return GetLayerId();
                case AvailableLightCustomReportNonDateKey.StackMapServiceId:
                    return StackMapServiceId;
            }
            return RawData?.GetDimensionKey(filter, delGenerateObject);                
        }

        /// <summary>
        /// Looks up this service in the job's singleton map. The result is null when the singleton
        /// is absent or the lookup returns null.
        /// </summary>
        public int? GetLayerId()
            => FeederStackMapMappedServiceJob.Instance?[StackMapServiceId]?.LayerId;

        /// <summary>
        /// Returns zero when the dictionary is null or has no entry for the metric.
        /// </summary>
        private short GetPageViewsWithErrors(AvailablePartitionTestReportMetricType metricType)
        {
            short result = 0;
            // TryGetValue sets result to the default of zero on a miss, and the null-conditional
            // call skips it entirely when the dictionary is null.
            DictionaryMetricTypeToPageViews?.TryGetValue(metricType, out result);
            return result;
        }

        /// <summary>
        /// Treats each waterfall metric as one record of this service.
        /// </summary>
        private void AggregateSecondaryServicesMetrics(List<SyntheticNodeWaterfallMetric> listMetrics)
        {
            // The list count is narrowed to short before being added to the short counter.
            CountRecords += (short)listMetrics.Count;

            foreach (var metric in listMetrics)
            {
                var finalMetric = metric.GetFinalMetric();
                // A final metric counts as a failure only if it is an error and is neither
                // cancelled nor one of the two object-content system error kinds.
                if (finalMetric.IsError
                    && !finalMetric.IsCancelledError
                    && !finalMetric.IsObjectContentSystemError
                    && !finalMetric.IsObjectContentSystemErrorRequest)
                {
                    CountRecordFailures++;
                }
            }
            // Time is taken once for the whole list through BaseZoneData rather than summed item
            // by item here.
            StartToEndTimeMsec += BaseZoneData.GetStartToEndTimeMsec(listMetrics);
        }
        
        /// <summary>
        /// Adds exactly one record for the page, judged by the raw data's page availability rather
        /// than by the waterfall metric.
        /// </summary>
        private void AggregatePrimaryServiceMetrics(SyntheticNodeWaterfallMetric pageMetric, SyntheticNodeEmulatedRawData rawData)
        {
            var isSuccess = rawData.IsPageAvailable;
            CountRecords++;
            if (!isSuccess) 
                CountRecordFailures++;

            // An available page is treated as Success even if the raw data holds an error type, so
            // nothing is recorded in the page-view dictionary.
            var errorType = isSuccess ? AvailableSyntheticErrorType.Success : rawData.ErrorType;
            if (errorType != AvailableSyntheticErrorType.Success)
                AddToDictionaryMetricTypeToPageViews(errorType);
            // The page's total time is summed into the service's elapsed time.
            StartToEndTimeMsec += rawData.TotalTimeMSec;
        }


        /// <summary>
        /// Increments the page-view count for the metric mapped to this error type; unmapped error
        /// types are ignored.
        /// </summary>
        private void AddToDictionaryMetricTypeToPageViews(AvailableSyntheticErrorType errorType)
        {
            if (DictionaryErrorTypeToMetricUsed.TryGetValue(errorType, out var metricType)) {
                DictionaryMetricTypeToPageViews = DictionaryMetricTypeToPageViews ?? new Dictionary<AvailablePartitionTestReportMetricType, short>();
                DictionaryMetricTypeToPageViews.TryGetValue(metricType, out var count);
                // A metric seen for the first time reads 0 from TryGetValue and is stored as 1.
                DictionaryMetricTypeToPageViews[metricType] = ++count;
            }
        }
    }
}
