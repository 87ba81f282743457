/*
 * Measurement that also exposes nullable average, weighted average, minimum and maximum, and its
 * total as a double, nullable double and long.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    public interface IAverageMeasurement : IMeasurement
    {
        double? AverageNullable { get; }

        double? MaxNullable { get; }

        double? MinNullable { get; }

        double TotalDouble { get; }

        double? TotalDoubleNullable { get; }

        long TotalLong { get; }

        double? WeightedAverageNullable { get; }
    }
}
