/*
 * Performance overview report kinds numbered 0 to 4; DivisionOverview, with value 0, is the
 * default.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailablePerformanceReportType
    {
        DivisionOverview = 0,
        TransactionOverview = 1,
        TransactionOverviewAvailability = 2,
        CustomPerformanceOverview = 3,
        DataviewPerformanceOverview = 4,
    }
}
