/*
 * Bundles cloning, equality, JSON reading and writing, monitor header, content and footer output,
 * and randomization with metric members: chart and metric names, count aggregation, merging
 * another metric, PrepareWrite, and a nullable value lookup by modifier.
 */
using System;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Threading
{
    public interface IAdditionalTimeIntervalMetric : ICloneable, IEquatable<IAdditionalTimeIntervalMetric>, IJsonReaderWriter, IJsonReader, IJsonWriter, IMonitorHeaderContentFooter, IMonitorHeader, IMonitorContent, IMonitorFooter, IRandomize
    {
        String ChartName { get; }
        String MetricName { get; }

        void Aggregate(Int64 count);
        Double? GetTimeIntervalMetricValue(String modifier);
        void Merge(IAdditionalTimeIntervalMetric metric);
        void PrepareWrite();
    }
}
