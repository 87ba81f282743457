/*
 * Double-valued counterpart of IRatioMeasurement: numerator, denominator and nullable ratio as
 * doubles, plus the base measurement calls.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    public interface IRatioMeasurementDouble : IMeasurement
    {
        double Numerator { get; }

        double Denominator { get; }

        double? RatioNullable { get; }
    }
}
