/*
 * Measurement kinds 0 to 2, numbered like the first three MetricDataType values.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailablePartitionTestReportMeasurementType
    {
        Counter = 0,
        Average = 1,
        Median  = 2,
    }
}
