/*
 * Ratio measurement over a long numerator and denominator with a nullable ratio;
 * IRatioMeasurementDouble mirrors it with doubles.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    public interface IRatioMeasurement : IMeasurement
    {
        long Numerator { get; }

        long Denominator { get; }

        double? RatioNullable { get; }
    }
}
