/*
 * Contract for report rows that register metrics and aggregate measurements into them. A caller
 * passes each IMeasurement with its metric type and a shared ReportAggregationHelperData to
 * AggregateMeasurement, which reports a bool, then reads the result through GetMetricValue, which
 * may return null.
 */
using System.Collections.Generic;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	public interface IReportAggregationData : IReportDimensionData
	{
		List<AvailablePartitionTestReportMetricType> RegisteredMetrics { get; }

		bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData);
		double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData);
	}
}
