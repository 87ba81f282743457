/*
 * Chart kinds 0 to 6, with Default at 0; Cumulative, HeatMap and Visualization continue at 4 to 6.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailablePerformanceChartType
    {
        Default = 0,
        Scatterplot = 1,
        Statistical = 2,
        Histogram = 3,

        Cumulative = 4,
        HeatMap = 5,
        Visualization = 6,
    }
}
