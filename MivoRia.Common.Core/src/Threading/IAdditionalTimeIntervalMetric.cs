/*
 * Combines cloning, equality, JSON reading and writing, header/footer output and randomizing with
 * chart and metric names, count aggregation, merging two metrics, write preparation and a
 * per-modifier value that may be null.
 */
using System;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Threading
{
	public interface IAdditionalTimeIntervalMetric : ICloneable, IEquatable<IAdditionalTimeIntervalMetric>, IJsonReaderWriter, IMonitorHeaderContentFooter, IRandomize
	{
		string ChartName { get; }
		string MetricName { get; }
		void Aggregate(long count);
		double? GetTimeIntervalMetricValue(string modifier);
		void Merge(IAdditionalTimeIntervalMetric metric);
		void PrepareWrite();
	}
}
