using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Common.Data;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public class GlimpseFlexDataReadOnly : IGlimpseFlexData, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered
    {
        #region constants

        /// <summary>
        /// A single shared instance supplies the registered dimension and metric lists, so every
        /// read-only view reports the same registrations.
        /// </summary>
        private static readonly GlimpseFlexData FlexDataForOTF = new GlimpseFlexData();

        // These paths are used to read specific values from customer data
        public const string EventMessagePath = "$*";
        /// <summary>
        /// These literal paths must match the keys in the metric index dictionary, because
        /// GetEndpointDeviceScore looks values up by these strings.
        /// </summary>
        public const string MetricCpuUsagePath = "$.cpu";
        public const string MetricMemUsagePath = "$.mem";
        public const string MetricWsqPath = "$.wsq";

        // These paths are used to reference them through dictionaries
        private static readonly JsonPath EventMessageParsedPath = new JsonPath(EventMessagePath);
        private static readonly JsonPath MetricCpuUsageParsedPath = new JsonPath(MetricCpuUsagePath);
        private static readonly JsonPath MetricMemUsageParsedPath = new JsonPath(MetricMemUsagePath);
        private static readonly JsonPath MetricWsqParsedPath = new JsonPath(MetricWsqPath);

        // This group of paths is used to calculate the Endpont Device Score metric 
        private static readonly JsonPath[] EndpointScorePaths = new JsonPath[]
        {
            MetricCpuUsageParsedPath,
            MetricMemUsageParsedPath,
            MetricWsqParsedPath
        };

        #endregion constants

        #region private members

        /// <summary>
        /// Keys are path query strings such as "$.cpu", matched exactly against the queries passed
        /// to the lookup methods.
        /// </summary>
        private Dictionary<string, int> _dictionaryPathToDimensionIndex;
        private Dictionary<string, int> _dictionaryPathToMetricIndex;

        #endregion private members

        #region public members

        /// <summary>
        /// The flex record used to resolve dimension keys that are not stored in this object.
        /// </summary>
        public GlimpseFlexRecord FlexRecord { get; set; }
        
        /// <summary>
        /// List of Metric values. If the value is null then we cannot calculate this metric based on the content of data.
        /// This is a very quick lookup operation and getting the metric value is O(1)
        /// </summary>
        public double?[] MetricValues { get; set; }

        /// <summary>
        /// Returns the Dimension Values.
        /// They are located in such a way that it becomes easy to request one of them by index
        /// This is a very quick way of constructing a Dimension Key based on a Dimensions set of groups and get the results in O(n).
        /// </summary>
        public string[] DimensionValues { get; set; }

        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions => FlexDataForOTF.RegisteredDimensions;

        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics => FlexDataForOTF.RegisteredMetrics;

        #endregion public members

        #region constructors

        /// <summary>
        /// The dictionaries map a path query to an index into DimensionValues and MetricValues, so
        /// each index must lie within the matching array's bounds.
        /// </summary>
        public GlimpseFlexDataReadOnly(Dictionary<string,int> dictionaryPathToDimensionIndex, Dictionary<string, int> dictionaryPathToMetricIndex)
        {
            _dictionaryPathToDimensionIndex = dictionaryPathToDimensionIndex;
            _dictionaryPathToMetricIndex = dictionaryPathToMetricIndex;
        }

        #endregion constructors

        #region public methods

        /// <summary>
        /// Attempts to returns the Json Path associated with a Dimension Type given the Light Custom Report Non-Date Key
        /// </summary>
        public static JsonPath GetPath(FeederDataViewDimension dimension)     
        {
            // Custom properties carry their own JSON path; every other dimension type maps to a
            // fixed path or to null.
            if (dimension.DimensionType == AvailableLightCustomReportNonDateKey.CustomProperty)
                return dimension.JsonPathObject;
            else
                return GetPath(dimension.DimensionType);
        }

        /// <summary>
        /// Attempts to returns the Json Path associated with a Dimension Type given the Light Custom Report Non-Date Key
        /// </summary>
        public static JsonPath GetPath(AvailableLightCustomReportNonDateKey dimensionType)
        {
            if (dimensionType == AvailableLightCustomReportNonDateKey.EventMessage)
                return EventMessageParsedPath;
            else
                return null;
        }

        /// <summary>
        /// Returns the List of Json Paths associated with a Metric Type if applicable.
        /// </summary>
        public static JsonPath[] GetPaths(AvailablePartitionTestReportMetricType metricType, JsonPath jsonPath)
        {
            // The endpoint score always needs the CPU, memory and wsq paths together; other
            // metrics use the single given path, or null when none is given.
            if (metricType == AvailablePartitionTestReportMetricType.EndpointScore)
                return EndpointScorePaths;
            else if (jsonPath != null)
                return new JsonPath[] { jsonPath };
            else
                return null;
        }

        #endregion public methods

        #region IMeasurementAggregationData interface implementation
        /// <summary>
        /// Returns the Dimension value associated with a Json Path.
        /// </summary>
        /// <param name="jsonPath">The Json Path of the dimension</param>
        /// <returns>string</returns>
        public string GetDimensionKey(JsonPath jsonPath) => GetDimensionKey(jsonPath.Query); 

        public string GetDimensionKey(string dimensionKey)
        {
            // A null DimensionValues array or an unregistered path both yield an empty string
            // rather than null, so callers building a dimension key always get a string.
            if (DimensionValues != null && _dictionaryPathToDimensionIndex.TryGetValue(dimensionKey, out int dimensionIndex))
                return DimensionValues[dimensionIndex];
            else
                return string.Empty;
        }

        public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.EventMessage:
                    return GetDimensionKey(EventMessagePath);

                case AvailableLightCustomReportNonDateKey.CustomProperty:
                    // The parsed JSON path query takes precedence; the filter's associated key is
                    // used only when no path object is present.
                    return GetDimensionKey(filter.JsonPathObject?.Query
                        ?? filter.FilterAssociatedKey);
            }
            // Any filter type other than event message or custom property is resolved by the flex
            // record; with no flex record set the result is null.
            return FlexRecord?.GetDimensionKey(filter, delGenerateObject);
        }

        /// <summary>
        /// This method is to be used with the following metric indicators
        /// 1. Number of warnings
        /// 2. Number of critical alerts
        /// 3. HTTP Response Code
        /// 4. Custom JSON Value
        /// </summary>
        public double? GetMetricValue(string metricKey)
        {
            // Returns null when there are no metric values, the key is null, or the path was not
            // registered, meaning the metric cannot be calculated from this record.
            if (MetricValues != null
                && metricKey != null
                && _dictionaryPathToMetricIndex.TryGetValue(metricKey, out int metricIndex))
            {
                return MetricValues[metricIndex];
            }
            return null;
        }

        /// <summary>
        /// This method is used only internally to obtain the Endpoint Device Score metric.
        /// </summary>
        /// <returns>The calculated Endpoint Device Score</returns>
        public double? GetEndpointDeviceScore()
        {
            double? cpuUsage = GetMetricValue(MetricCpuUsagePath);
            double? memUsage = GetMetricValue(MetricMemUsagePath);
            // The stored wsq reading is cast from double to int, so any fractional part is dropped
            // before scoring; a null reading stays null.
            int? wsq = (int?)GetMetricValue(MetricWsqPath);

            return EndpointScoreUtilities.GenerateDeviceScore(cpuUsage, memUsage, wsq);
        }

        /// <summary>
        /// This method is used for all but the following metric types:
        /// 1. Average Response Time
        /// 2. Time to First Paint
        /// 3. Transaction Success
        /// </summary>
        /// <param name="metricType">The metric type.</param>
        /// <returns>The metric value associated with the metric type.</returns>
        public double? GetMetricValue(
            AvailablePartitionTestReportMetricType metricType,        // In use to determine what to do here
            ReportAggregationHelperData helperData)   // Required for indicators and insight metrics only
        {
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.WarningsCount:
                    // The parsed JSON path query is preferred over the insight indicator key,
                    // matching the lookup used in AggregateMeasurement.
                    double? indicatorValue = GetMetricValue(helperData.JsonPathObject?.Query
                        ?? helperData.InsightIndicatorKey);
                    // Warning counts are truncated to whole numbers, e.g. 2.7 becomes 2; a missing
                    // value is passed through as null rather than zero.
                    return indicatorValue.HasValue ? (int)indicatorValue.Value : indicatorValue;

                case AvailablePartitionTestReportMetricType.EndpointScore:
                    return GetEndpointDeviceScore();

                case AvailablePartitionTestReportMetricType.DataPointsCount:
                    // Each record is one data point, so the count is always 1 regardless of the
                    // stored values.
                    return 1;

                default:
                    // Unsupported metric types yield null, meaning the value cannot be calculated
                    // from this record.
                    return null;
            }
        }

        /// <summary>
        /// This method lets the calculation be done by the measurement object.
        /// </summary>
        /// <param name="measurement">The measurement being aggregated in this metric.</param>
        /// <param name="metricType">The metric type required.</param>
        /// <param name="helperData">The aggregation helper data.</param>
        /// <returns>true if the measurement parameters were valid, false if they were not.</returns>
        public bool AggregateMeasurement(
                IMeasurement measurement,       // Satisfies all the following methods
                AvailablePartitionTestReportMetricType metricType,        // In use to determine what to do here
                ReportAggregationHelperData helperData)   // Required for indicators and insight metrics only
        {
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.WarningsCount:
                    // A missing value is still forwarded, leaving the handling of null to the
                    // aggregation routine.
                    double? val = GetMetricValue(helperData.JsonPathObject?.Query
                        ?? helperData.InsightIndicatorKey);

                    return GlimpseDetailsRecord.AggregateMeasurement(measurement, val, helperData);

                case AvailablePartitionTestReportMetricType.EndpointScore:

                    return GlimpseDetailsRecord.AggregateMeasurement(
                        measurement,
                        GetEndpointDeviceScore(),
                        helperData);

                case AvailablePartitionTestReportMetricType.DataPointsCount:
                    // Every record adds one to the data point counter, matching the constant 1
                    // returned by GetMetricValue.
                    return GlimpseDetailsRecord.IncrementCounterMeasurement(
                        measurement,
                        true,
                        helperData);

                default:
                    // Metric types not handled here report false so the caller can tell the
                    // measurement was not aggregated.
                    return false;
            }
        }

        #endregion IReportAggregationData interface implementation
    }
}
