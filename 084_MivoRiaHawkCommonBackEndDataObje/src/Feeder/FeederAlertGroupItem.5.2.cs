/*
 * Builds the parts of a tracing-alert request from this alert group item's stored fields. The
 * metric name and statistic type come from the subtype and data-type ids, the query filters from
 * _listFilters, one SERVICE dimension from Threshold, and the threshold comparison from the
 * trigger operator and range. Each bool-returning builder reports failure by returning false and
 * writing a reason to _mostRecentTracingAlertRequestErrorMsg. That message is shared: a later
 * failure overwrites an earlier one, and no method here clears it on success. The threshold
 * comparison calls the operator mapping first and stops if that fails.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public partial class FeederAlertGroupItem
        : BaseVersionedData,
        ICloneable,
        IComparable<FeederAlertGroupItem>,
        IDataValidator,
        IEquatable<FeederAlertGroupItem>,
        IIsActive,
        IJsonReaderWriter,
        IFeederSyntheticNodeTestDictionaryReaderWriter,
        IFeederSyntheticNodeTestByteDictionaryReaderWriter,
        IKey,
        IMonitorHeaderContentFooterPivoted,
        IName,
        IRandomize
    {
        /// <summary>
        /// Maps _alertSubtypeId to a metric name and type. Only the response-time subtype reads
        /// _dataTypeId; the errors, requests and score subtypes all use the count type. Example: a
        /// response-time subtype with an unlisted data type falls to the inner default and yields
        /// the average type.
        /// </summary>
        private bool GetTracingAlertRequestMetric(out string metricName, out string metricType)
        {
            // Out parameters must be assigned on every path; null here is what marks an
            // unrecognized subtype.
            metricName = null;
            metricType = null;

            // Casting an int id to an enum does not throw; an id outside the enum simply matches
            // no case and ends in failure below.
            AvailableAlertSubtype alertSubtype = (AvailableAlertSubtype)_alertSubtypeId;
            AvailablePartitionTestReportMetricDataType dataType = (AvailablePartitionTestReportMetricDataType)_dataTypeId;

            switch (alertSubtype)
            {
                case AvailableAlertSubtype.TracingAlertRequestTotalErrors:
                    metricName = TracingAlertsKeyMetricNameErrors;
                    metricType = TracingAlertsKeyMetricTypeCount;
                    break;
                case AvailableAlertSubtype.TracingAlertRequestTotalRequests:
                    metricName = TracingAlertsKeyMetricNameRequests;
                    metricType = TracingAlertsKeyMetricTypeCount;
                    break;
                case AvailableAlertSubtype.TracingAlertRequestTotalResponseTimeDuration:
                    metricName = TracingAlertsKeyMetricNameResponseTime;
                    switch (dataType)
                    {
                        // The default shares the average branch, so any data type not listed still
                        // succeeds with the average type.
                        case AvailablePartitionTestReportMetricDataType.ResponseSummaryMetricsAverage:
                        default:
                            metricType = TracingAlertsKeyMetricTypeAverage;
                            break;
                        case AvailablePartitionTestReportMetricDataType.ResponseSummaryMetricsMaximumValue:
                            metricType = TracingAlertsKeyMetricTypeMax;
                            break;
                        case AvailablePartitionTestReportMetricDataType.ResponseSummaryMetricsMedian:
                            metricType = TracingAlertsKeyMetricTypeMedian;
                            break;
                        case AvailablePartitionTestReportMetricDataType.ResponseSummaryMetricsMinimumValue:
                            metricType = TracingAlertsKeyMetricTypeMin;
                            break;
                        case AvailablePartitionTestReportMetricDataType.ResponseSummaryMetricsPercentile25:
                            metricType = TracingAlertsKeyMetricTypePercentile25;
                            break;
                        case AvailablePartitionTestReportMetricDataType.ResponseSummaryMetricsPercentile75:
                            metricType = TracingAlertsKeyMetricTypePercentile75;
                            break;
                        case AvailablePartitionTestReportMetricDataType.ResponseSummaryMetricsPercentile85:
                            metricType = TracingAlertsKeyMetricTypePercentile85;
                            break;
                        case AvailablePartitionTestReportMetricDataType.ResponseSummaryMetricsPercentile95:
                            metricType = TracingAlertsKeyMetricTypePercentile95;
                            break;
                        case AvailablePartitionTestReportMetricDataType.ResponseSummaryMetricsPercentile99:
                            metricType = TracingAlertsKeyMetricTypePercentile99;
                            break;
                        case AvailablePartitionTestReportMetricDataType.ResponseSummaryMetricsSum:
                            metricType = TracingAlertsKeyMetricTypeSum;
                            break;
                    }
                    break;
                case AvailableAlertSubtype.TracingAlertRequestTotalScore:
                    metricName = TracingAlertsKeyMetricNameScore;
                    metricType = TracingAlertsKeyMetricTypeCount;
                    break;
            }
            // Every branch that sets metricName also sets metricType (the inner default ensures
            // this for response time), so checking the name alone is enough.
            bool success = !string.IsNullOrEmpty(metricName);
            if (!success)
                _mostRecentTracingAlertRequestErrorMsg = $"Invalid sub-type: {alertSubtype}";
            return success;
        }

        /// <summary>
        /// Turns each filter into an object holding a name and a comparison with an operator and a
        /// value or values. Filter types other than Service, ServiceId and ServiceType are skipped
        /// silently. It fails on a bad JSON array, a repeated filter name, no usable filters, or
        /// when neither the SERVICE nor the system-id filter is present. On failure,
        /// listQueryFilters may already hold filters added before the one that failed.
        /// </summary>
        private bool GetTracingAlertRequestQueryFilters(out List<JsonObject> listQueryFilters)
        {
            // Tracks the names already emitted; it drives both the duplicate check and the
            // required-filter checks after the loop.
            Dictionary<string, JsonObject> dictionaryFilterNames = new Dictionary<string, JsonObject>();
            listQueryFilters = new List<JsonObject>();

            foreach (FeederAlertGroupItemFilter filterItem in _listFilters)
            {
                string filterName = null;

                switch (filterItem.FilterType)
                {
                    case AvailableLightCustomReportNonDateKey.Service:
                        filterName = "SERVICE";
                        break;
                    case AvailableLightCustomReportNonDateKey.ServiceId:
                        filterName = TracingAlertsKeyQueryFilterNameSystemId;
                        break;
                    case AvailableLightCustomReportNonDateKey.ServiceType:
                        filterName = TracingAlertsKeyQueryFilterNameTraceType;
                        break;
                }

                // Unmapped filter types produce no entry and no error.
                if (string.IsNullOrEmpty(filterName))
                    continue;

                bool filterIsExclude = filterItem.IsFilterExclude;
                string filterValue = filterItem.FilterValuesDenormalized;
                bool hasMultipleValues = false;

                // For a JSON-array filter, one element is unwrapped into a single value compared
                // with equals or not-equals. Two or more elements leave filterValue as the
                // original text and switch to in or not-in. Example: ["a","b"] with exclude set
                // gives the not-in operator under the plural values key.
                if (filterItem.IsFilterJsonArray)
                {
                    JsonObject jsonFilter = new JsonObject();
                    // A -1 from ParseSafe is treated as a parse failure; a value that is not an
                    // array, or an empty array, is rejected the same way.
                    if ((jsonFilter.ParseSafe(filterValue) == -1) || !jsonFilter.IsArray || jsonFilter.ArrayObject.Count == 0)
                    {
                        _mostRecentTracingAlertRequestErrorMsg = "Invalid JSON array for filter: " + filterValue;
                        return false;
                    }
                    if (1 < jsonFilter.ArrayObject.Count)
                    {
                        hasMultipleValues = true;
                    }
                    else
                    {
                        // The single element's string form replaces the array text, so the filter
                        // is sent as a plain equality on that element.
                        filterValue = jsonFilter.ArrayObject[0].ToString();
                    }
                }

                // The operator comes from two flags. Include with one value gives equals, include
                // with several gives in, and exclude gives not-equals or not-in. The value key is
                // singular or plural to match.
                var filterDictionary = new Dictionary<string, JsonObject>
                {
                    ["name"] = new JsonObject(filterName),
                    ["comparison"] = new JsonObject(
                        new Dictionary<string, JsonObject>
                        {
                            [TracingAlertsKeyComparisonOperator] = new JsonObject(filterIsExclude
                                ? (hasMultipleValues
                                    ? TracingAlertsKeyComparisonOperatorNotIn
                                    : TracingAlertsKeyComparisonOperatorNotEquals)
                                : (hasMultipleValues
                                    ? TracingAlertsKeyComparisonOperatorIn
                                    : TracingAlertsKeyComparisonOperatorEquals)),
                            [hasMultipleValues 
                                ? TracingAlertsKeyComparisonStringValues 
                                : TracingAlertsKeyComparisonStringValue] = new JsonObject(filterValue)
                        }
                    )
                };

                // A second filter with the same mapped name aborts the whole build rather than
                // merging values. Service and ServiceId map to different names, so both may appear
                // together.
                if (!dictionaryFilterNames.TryGetValue(filterName, out _))
                {
                    var dictionaryToAdd = new JsonObject(filterDictionary);
                    listQueryFilters.Add(dictionaryToAdd);
                    dictionaryFilterNames.Add(filterName, dictionaryToAdd);
                }
                else
                {
                    _mostRecentTracingAlertRequestErrorMsg = "Duplicate filter: " + filterName;
                    return false;
                }
            }

            // Reached when _listFilters is empty or every filter had an unmapped type.
            if (dictionaryFilterNames.Count == 0)
            {
                _mostRecentTracingAlertRequestErrorMsg = "No valid filters";
                return false;
            }

            // A trace-type filter alone is not enough; at least one of SERVICE or system id is
            // required.
            if (!dictionaryFilterNames.ContainsKey("SERVICE") 
                && !dictionaryFilterNames.ContainsKey(TracingAlertsKeyQueryFilterNameSystemId))
            {
                _mostRecentTracingAlertRequestErrorMsg = "Missing required filters";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Always returns a one-element list that groups by SERVICE. Only when Threshold is above 1
        /// does it add a filter requiring the number of services to be at least Threshold. Example:
        /// Threshold 3 adds a greater-or-equal comparison against 3; Threshold 1 or 0 adds no
        /// filter.
        /// </summary>
        private List<JsonObject> GetTracingAlertRequestDimensions()
        {
            var jsonDimensionsSerialize = new Dictionary<string, JsonObject>
            {
                ["name"] = new JsonObject("SERVICE")
            };

            if (1 < Threshold)
            {
                var filterDic = new Dictionary<string, JsonObject>
                {
                    ["name"] = new JsonObject(TracingAlertsKeyDimensionFilterNameNumberOfServices),
                    ["comparison"] = new JsonObject(
                        new Dictionary<string, JsonObject>
                        {
                            [TracingAlertsKeyComparisonOperator] = new JsonObject(TracingAlertsKeyComparisonOperatorGreaterThanOrEquals),
                            [TracingAlertsKeyComparisonNumericValue] = new JsonObject(Threshold)
                        }
                    )
                };
                jsonDimensionsSerialize[TracingAlertsKeyDimensionFilter] = new JsonObject(filterDic);
            }

            List<JsonObject> listDimensionsDictionaries = new List<JsonObject>
            {
                new JsonObject(jsonDimensionsSerialize)
            };

            return listDimensionsDictionaries;
        }

        /// <summary>
        /// Maps _triggerOperatorTypeId to the request's operator string. Any value not listed
        /// leaves the output null, returns false and records the operator in the error message.
        /// </summary>
        private bool GetTracingAlertRequestMetricComparisonOperator(out string metricComparisonOperator)
        {
            metricComparisonOperator = null;

            AvailableOperatorType operatorType = (AvailableOperatorType)_triggerOperatorTypeId;

            switch (operatorType)
            {
                case AvailableOperatorType.Between:
                    metricComparisonOperator = TracingAlertsKeyComparisonOperatorBetween;
                    break;
                case AvailableOperatorType.Equals:
                    metricComparisonOperator = TracingAlertsKeyComparisonOperatorEquals;
                    break;
                case AvailableOperatorType.GreaterThan:
                    metricComparisonOperator = TracingAlertsKeyComparisonOperatorGreaterThan;
                    break;
                case AvailableOperatorType.GreaterThanOrEqual:
                    metricComparisonOperator = TracingAlertsKeyComparisonOperatorGreaterThanOrEquals;
                    break;
                case AvailableOperatorType.In:
                    metricComparisonOperator = TracingAlertsKeyComparisonOperatorIn;
                    break;
                case AvailableOperatorType.LessThan:
                    metricComparisonOperator = TracingAlertsKeyComparisonOperatorLessThan;
                    break;
                case AvailableOperatorType.LessThanOrEqual:
                    metricComparisonOperator = TracingAlertsKeyComparisonOperatorLessThanOrEquals;
                    break;
                case AvailableOperatorType.NotBetween:
                    metricComparisonOperator = TracingAlertsKeyComparisonOperatorNotBetween;
                    break;
                case AvailableOperatorType.NotEqual:
                    metricComparisonOperator = TracingAlertsKeyComparisonOperatorNotEquals;
                    break;
                case AvailableOperatorType.NotIn:
                    metricComparisonOperator = TracingAlertsKeyComparisonOperatorNotIn;
                    break;
            }

            bool success = !string.IsNullOrEmpty(metricComparisonOperator);
            if (!success) _mostRecentTracingAlertRequestErrorMsg = $"Invalid metric comparison operator: {operatorType}";
            return success;
        }

        /// <summary>
        /// Builds the threshold comparison. The warning value is _triggerRangeStart, or 0 when it
        /// has no value, and the critical value is added only when _triggerRangeEnd has one. Both
        /// are converted to long before being written. Example: start null and end 50 give warning
        /// 0 and critical 50; start 10 and no end give warning 10 with no critical key.
        /// </summary>
        private bool GetTracingAlertRequestMetricThresholdComparison(out JsonObject json)
        {
            json = null;
            // On failure json stays null, and the reason was already recorded by the operator
            // mapping, so it is not overwritten here.
            if (!GetTracingAlertRequestMetricComparisonOperator(out string comparisonOperator))
                return false;

            var dictionary = new Dictionary<string, JsonObject>
            {
                [TracingAlertsKeyComparisonOperator] = new JsonObject(comparisonOperator),
                [TracingAlertsKeyMetricThresholdComparisonWarningValue] =
                    new JsonObject((long)_triggerRangeStart.GetValueOrDefault())
            };
            if (_triggerRangeEnd.HasValue)
                dictionary[TracingAlertsKeyMetricThresholdComparisonCriticalValue] =
                    new JsonObject((long)_triggerRangeEnd.Value);
            json = new JsonObject(dictionary);
            return true;
        }
    }
}
