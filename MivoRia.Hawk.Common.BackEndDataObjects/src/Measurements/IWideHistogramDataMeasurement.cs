/*
 * Median measurement that also builds WideHistogramData, taking the histogram interval options
 * plus two byte wide indexes.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    public interface IWideHistogramDataMeasurement : IThinMedianMeasurement
    {
        WideHistogramData GenerateWideHistogram(int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero, bool allowExtraIntervalBeyondMax, byte wideIndex1, byte wideIndex2);
    }
}
