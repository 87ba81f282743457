/*
 * Kinds of element a report metric value can hold, numbered 0 to 11, with Double as the zero
 * default.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailablePartitionTestReportMetricDataElementType
    {
        Double                = 0,
        Histogram             = 1,
        BoxPlot               = 2,
        RateHistogram         = 3,
        Apdex                 = 4,
        Prediction            = 5,
        Average               = 6,
        Ratio                 = 7,
        Sampled               = 8,
        /// <summary>
        /// Sampled counterparts of Histogram (1) and RateHistogram (3).
        /// </summary>
        HistogramSampled      = 9,
        RateHistogramSampled  = 10,
        TraceRouteGraph       = 11,
    }
}
