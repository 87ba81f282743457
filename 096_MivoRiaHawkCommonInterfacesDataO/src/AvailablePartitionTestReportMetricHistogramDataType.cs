/*
 * Quantity a histogram metric holds, numbered 0 to 3, with Counter as the default.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailablePartitionTestReportMetricHistogramDataType
    {
        Counter = 0,
        Rate    = 1,
        Visits  = 2,
        Value   = 3,
    }
}
