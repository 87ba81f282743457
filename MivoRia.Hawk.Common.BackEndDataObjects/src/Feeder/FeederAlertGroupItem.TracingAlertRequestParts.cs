/*
 * Builds the JSON pieces of a tracing alert request from this item's stored ids, filters,
 * threshold and trigger range. These pieces are the metric name and type, the query filters, the
 * service dimension, the comparison operator and the threshold comparison. Each helper that can
 * fail sets _mostRecentTracingAlertRequestErrorMsg and returns false, so that field holds the
 * reason for the latest failed step. The threshold comparison helper resolves the operator through
 * its sibling first and stops if that step fails.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
  // ================================================================================================
  public partial class FeederAlertGroupItem
  {
    #region Data Validation

    // ------------------------------------------------------------------------------------------------
    private bool GetTracingAlertRequestMetric(out string metricName, out string metricType)
    // ------------------------------------------------------------------------------------------------
    {
      // Both outputs start as null, so any subtype or data type that matches no case below leaves
      // them null for the success check.
      metricName = null;
      metricType = null;

      // These casts turn stored integer ids into enum values without checking them, so an id
      // outside the enum still casts and simply matches no case.
      AvailableAlertSubtype alertSubType = (AvailableAlertSubtype)_alertSubtypeId;
      AvailablePartitionTestReportMetricDataType dataType = (AvailablePartitionTestReportMetricDataType)_dataTypeId;

      // Only four subtypes yield a metric name; any other subtype leaves metricName null and the
      // method returns false.
      switch (alertSubType)
      {
        case AvailableAlertSubtype.NewRelicTracingErrors:
          metricName = TracingAlertsKeyMetricNameErrors;
          metricType = TracingAlertsKeyMetricTypeCount;
          break;

        case AvailableAlertSubtype.NewRelicTracingRequests:
          metricName = TracingAlertsKeyMetricNameRequests;
          metricType = TracingAlertsKeyMetricTypeCount;
          break;

        // For response time the metric type comes from the item's data type rather than being
        // fixed at count as for the other subtypes.
        case AvailableAlertSubtype.NewRelicTracingResponseTime:
          metricName = TracingAlertsKeyMetricNameResponseTime;

          // A data type that matches none of these cases leaves metricType null while metricName
          // is already set.
          switch (dataType)
          {
            case AvailablePartitionTestReportMetricDataType.skAverageValue:
              metricType = TracingAlertsKeyMetricTypeAverage;
              break;

            case AvailablePartitionTestReportMetricDataType.skMax:
              metricType = TracingAlertsKeyMetricTypeMax;
              break;

            case AvailablePartitionTestReportMetricDataType.skMedian:
              metricType = TracingAlertsKeyMetricTypeMedian;
              break;

            case AvailablePartitionTestReportMetricDataType.skMin:
              metricType = TracingAlertsKeyMetricTypeMin;
              break;

            case AvailablePartitionTestReportMetricDataType.skP25:
              metricType = TracingAlertsKeyMetricTypePercentile25;
              break;

            case AvailablePartitionTestReportMetricDataType.skP75:
              metricType = TracingAlertsKeyMetricTypePercentile75;
              break;

            case AvailablePartitionTestReportMetricDataType.skP85:
              metricType = TracingAlertsKeyMetricTypePercentile85;
              break;

            case AvailablePartitionTestReportMetricDataType.skP95:
              metricType = TracingAlertsKeyMetricTypePercentile95;
              break;

            case AvailablePartitionTestReportMetricDataType.skP99:
              metricType = TracingAlertsKeyMetricTypePercentile99;
              break;

            case AvailablePartitionTestReportMetricDataType.skSum:
              metricType = TracingAlertsKeyMetricTypeSum;
              break;
          }

          break;

        case AvailableAlertSubtype.NewRelicTracingScore:
          metricName = TracingAlertsKeyMetricNameScore;
          metricType = TracingAlertsKeyMetricTypeCount;
          break;
      }

      // Success depends only on metricName; metricType is not checked. For example, the requests
      // subtype gives the requests name with the count type and returns true.
      bool result = !string.IsNullOrEmpty(metricName);

      // The message formats the enum value, so an id that is not a defined member shows as its
      // number.
      if (!result) _mostRecentTracingAlertRequestErrorMsg = string.Format("Invalid sub-type: {0}", alertSubType);

      return result;
    }

    // ------------------------------------------------------------------------------------------------
    private bool GetTracingAlertRequestQueryFilters(out List<JsonObject> listQueryFilters)
    // ------------------------------------------------------------------------------------------------
    {
      // Keyed by the outgoing filter name, this map finds duplicate names and later confirms that
      // a required name is present.
      Dictionary<string, JsonObject> uniqueNameJson = new();

      // The list is created before the loop, so on a failure return the caller still gets a list,
      // possibly holding filters added before the error.
      listQueryFilters = new List<JsonObject>();

      // Filters whose type matches no case below get a null name and are skipped without error.
      foreach (FeederAlertGroupItemFilter feederAlertGroupItemFilter in _listFilters)
      {
        string name = null;

        switch (feederAlertGroupItemFilter.FilterType)
        {
          // The service-name filter type is sent under the service filter name, and that name is
          // one of the two accepted by the required-filter check below.
          case AvailableLightCustomReportNonDateKey.TracingServiceName:
            name = "SERVICE";
            break;

          case AvailableLightCustomReportNonDateKey.NewRelicTracingAppId:
            name = TracingAlertsKeyQueryFilterNameSystemId;
            break;

          case AvailableLightCustomReportNonDateKey.NewRelicTracingTransactionType:
            name = TracingAlertsKeyQueryFilterNameTraceType;
            break;
        }

        if (!string.IsNullOrEmpty(name))
        {
          bool isFilterExclude = feederAlertGroupItemFilter.IsFilterExclude;
          string values = feederAlertGroupItemFilter.FilterValuesDenormalized;
          bool isJsonArray = false;

          // A JSON-array filter must parse as a non-empty array. ParseSafe returning -1 is treated
          // as a parse failure, and a non-array or an empty array also fails the whole call.
          if (feederAlertGroupItemFilter.IsFilterJsonArray)
          {
            JsonObject jsonValues = new();

            if (-1 == jsonValues.ParseSafe(values) || !jsonValues.IsArray || jsonValues.ArrayObject.Count == 0)
            {
              _mostRecentTracingAlertRequestErrorMsg = "Invalid JSON array for filter: " + values;
              return false;
            }

            // With two or more elements the values string is kept as it is and sent as a list. A
            // single-element array is unwrapped, so ["a"] becomes the lone element's text and is
            // sent as a single value.
            if (1 < jsonValues.ArrayObject.Count)
              isJsonArray = true;
            else
              values = jsonValues.ArrayObject[0].ToString();
          }

          // The operator comes from two flags. Exclude with a list gives not-in, exclude with a
          // single value gives not-equals, include with a list gives in, and include with a single
          // value gives equals. A list goes under the string-values key and a single value under
          // the string-value key.
          Dictionary<string, JsonObject> jsonFilter = new()
                                                      {
                                                        {
                                                          "name", new JsonObject(name)
                                                        },
                                                        {
                                                          "comparison", new JsonObject(new Dictionary<string, JsonObject>
                                                                                       {
                                                                                         {
                                                                                           TracingAlertsKeyComparisonOperator, new JsonObject(isFilterExclude
                                                                                                                                                ? isJsonArray
                                                                                                                                                    ? TracingAlertsKeyComparisonOperatorNotIn
                                                                                                                                                    : TracingAlertsKeyComparisonOperatorNotEquals
                                                                                                                                                : isJsonArray
                                                                                                                                                  ? TracingAlertsKeyComparisonOperatorIn
                                                                                                                                                  : TracingAlertsKeyComparisonOperatorEquals)
                                                                                         },
                                                                                         {
                                                                                           isJsonArray
                                                                                             ? TracingAlertsKeyComparisonStringValues
                                                                                             : TracingAlertsKeyComparisonStringValue, new JsonObject(values)
                                                                                         }
                                                                                       })
                                                        }
                                                      };

          // Only the first filter for each outgoing name is accepted. A second filter with the
          // same name, such as two service-name filters, fails the whole call. The null-forgiving
          // mark is safe here because the enclosing check already excluded a null or empty name.
          if (!uniqueNameJson.TryGetValue(name!, out _))
          {
            JsonObject jsonQueryFilter = new(jsonFilter);
            listQueryFilters.Add(jsonQueryFilter);
            uniqueNameJson.Add(name, jsonQueryFilter);
          }
          else
          {
            _mostRecentTracingAlertRequestErrorMsg = "Duplicate filter: " + name;
            return false;
          }
        }
      }

      // This fails when no filter had a recognised type, even if _listFilters itself had entries.
      if (uniqueNameJson.Count == 0)
      {
        _mostRecentTracingAlertRequestErrorMsg = "No valid filters";
        return false;
      }

      // At least one of the service or system-id filters must be present, so a request with only a
      // trace-type filter is rejected.
      if (!uniqueNameJson.ContainsKey("SERVICE") && !uniqueNameJson.ContainsKey(TracingAlertsKeyQueryFilterNameSystemId))
      {
        _mostRecentTracingAlertRequestErrorMsg = "Missing required filters";
        return false;
      }

      return true;
    }

    // ------------------------------------------------------------------------------------------------
    private List<JsonObject> GetTracingAlertRequestDimensions()
    // ------------------------------------------------------------------------------------------------
    {
      // The dimension always groups by service, and the method always returns a one-element list.
      Dictionary<string, JsonObject> dimensionJson = new()
                                                     {
                                                       {
                                                         "name", new JsonObject("SERVICE")
                                                       }
                                                     };

      // The number-of-services filter is added only when Threshold is above 1. For example,
      // Threshold 3 adds a "greater than or equal to 3" comparison, while 1 or less adds no
      // filter.
      if (1 < Threshold)
        dimensionJson[TracingAlertsKeyDimensionFilter] = new JsonObject(new Dictionary<string, JsonObject>
                                                                        {
                                                                          {
                                                                            "name", new JsonObject(TracingAlertsKeyDimensionFilterNameNumberOfServices)
                                                                          },
                                                                          {
                                                                            "comparison", new JsonObject(new Dictionary<string, JsonObject>
                                                                                                         {
                                                                                                           {
                                                                                                             TracingAlertsKeyComparisonOperator, new JsonObject(TracingAlertsKeyComparisonOperatorGreaterThanOrEquals)
                                                                                                           },
                                                                                                           {
                                                                                                             TracingAlertsKeyComparisonNumericValue, new JsonObject(Threshold)
                                                                                                           }
                                                                                                         })
                                                                          }
                                                                        });

      return new List<JsonObject> { new(dimensionJson) };
    }

    // ------------------------------------------------------------------------------------------------
    private bool GetTracingAlertRequestMetricComparisonOperator(out string metricComparisonOperator)
    // ------------------------------------------------------------------------------------------------
    {
      metricComparisonOperator = null;

      // The stored trigger operator id is cast without validation; an undefined id matches no case
      // and leads to a false return.
      AvailableOperatorType operatorType = (AvailableOperatorType)_triggerOperatorTypeId;

      switch (operatorType)
      {
        case AvailableOperatorType.Between:
          metricComparisonOperator = TracingAlertsKeyComparisonOperatorBetween;
          break;

        case AvailableOperatorType.Equal:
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

      // An empty or null operator means no case matched. The message then names the operator
      // value, or the number of an undefined id.
      bool result = !string.IsNullOrEmpty(metricComparisonOperator);
      if (!result) _mostRecentTracingAlertRequestErrorMsg = string.Format("Invalid metric comparison operator: {0}", operatorType);

      return result;
    }

    // ------------------------------------------------------------------------------------------------
    private bool GetTracingAlertRequestMetricThresholdComparison(out JsonObject json)
    // ------------------------------------------------------------------------------------------------
    {
      json = null;

      // The operator is resolved first. On failure the callee has already set the error message,
      // and json stays null.
      if (!GetTracingAlertRequestMetricComparisonOperator(out string comparisonOperator))
        return false;

      // The warning value comes from the range start. A missing start becomes 0 through
      // GetValueOrDefault, and the cast to long drops any fractional part, for example 2.7 becomes
      // 2.
      Dictionary<string, JsonObject> thresholdJson = new()
                                                     {
                                                       {
                                                         TracingAlertsKeyComparisonOperator, new JsonObject(comparisonOperator)
                                                       },
                                                       {
                                                         TracingAlertsKeyMetricThresholdComparisonWarningValue, new JsonObject((long)_triggerRangeStart.GetValueOrDefault())
                                                       }
                                                     };

      // A critical value is added only when a range end exists. For example, start 5 and end 10
      // give warning 5 and critical 10, while start 5 with no end gives only warning 5.
      if (_triggerRangeEnd.HasValue)
        thresholdJson[TracingAlertsKeyMetricThresholdComparisonCriticalValue] = new JsonObject((long)_triggerRangeEnd.Value);

      json = new JsonObject(thresholdJson);

      return true;
    }
    #endregion
  }
  // ================================================================================================
}
